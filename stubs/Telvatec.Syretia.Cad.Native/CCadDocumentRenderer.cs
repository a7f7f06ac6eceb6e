// Stand-in for the native renderer object of the CAD system (CCadDocumentRenderer). It keeps the settings and the size it is given; it draws nothing.
using System;

namespace Telvatec.Syretia.Cad
{
    public unsafe struct CCadDocumentRenderer
    {
        internal CCadDocument* m_pDocument;
        internal CCadDocumentRenderer* m_pCompareSource;
        internal OdString* m_pRenderModule;
        internal IntPtr m_hWnd;
        internal int m_nWidth;
        internal int m_nHeight;
        internal int m_nBackgroundColor;
        internal int m_nMultisamplingLevel;
        internal int m_nCompareColorAdded;
        internal int m_nCompareColorRemoved;
        internal byte m_bInitialized;
        internal byte m_bMonochromeMode;
        internal byte m_bUseMipmapping;
        internal IntPtr m_pfnNewSceneAvailable;
        internal IntPtr m_pfnInitialized;
        internal IntPtr m_pfnUninitialized;
    }
}
