using System;
using System.Drawing;

namespace Telvatec.Syretia.Cad.Contract
{
    /// <summary>
    /// Draws a cad document into a window or a D3D surface.
    /// </summary>
    public interface ICadDocumentRenderer : IDisposable
    {
        IntPtr NativePtr { get; }

        ICadDocument CadDocument { get; }

        /// <summary>
        /// Gets or sets the window the renderer draws into.
        /// </summary>
        IntPtr WindowHandle { get; set; }

        /// <summary>
        /// Sets the name of the render module used by the next initialization.
        /// </summary>
        string RenderModule { set; }

        bool MonochromeMode { set; }

        Color BackgroundColor { set; }

        int MultisamplingLevel { set; }

        bool UseMipmappingForPaletteImages { set; }

        /// <summary>
        /// Sets the colours of the compare picture, as ARGB: what the drawing adds to its compare
        /// source, then what it removes.
        /// </summary>
        int[] CompareColors { set; }

        Size RenderSize { get; }

        bool IsInitialized();

        void Initialize(int width, int height);

        void Uninitialize();

        void UpdateSize(int width, int height);

        /// <summary>
        /// Draws the current scene.
        /// </summary>
        void Update();

        /// <summary>
        /// Gets the D3D surface holding the scene; IntPtr.Zero while there is none.
        /// </summary>
        IntPtr GetD3DSurface();

        bool IsInvalid();

        void Invalidate();

        void SetCompareSource(ICadDocumentRenderer referenceView);
    }
}
