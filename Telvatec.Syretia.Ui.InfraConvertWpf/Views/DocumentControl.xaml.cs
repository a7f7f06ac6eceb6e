/*
 * Forwards mouse input on MainGrid to the tool manager of the DocumentVersionViewModel held in
 * DataContext, with positions converted to physical pixels using the grid's DPI scale. Input is
 * passed on only while a CAD image view model exists and is not loading. Whenever the grid
 * resizes, the render host's visibility changes or the DataContext changes, the render surface
 * (window handle in window mode, then pixel size) is pushed to that CAD image view model. Model
 * and ToolManager are read from DataContext on every access, so a new DataContext takes effect at
 * once.
 */
using Telvatec.Syretia.CrossCutting.DataClasses;
using Telvatec.Syretia.Ui.ViewModels;
using Telvatec.Syretia.Ui.ViewModels.ToolManager;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Telvatec.Syretia.Ui.InfraConvertWpf.Views
{
    /// <summary>
    /// Interaktionslogik für DocumentControl.xaml
    /// </summary>
    public partial class DocumentControl : UserControl
    {
        public DocumentControl()
        {
            InitializeComponent();

            // Handlers hang on MainGrid, so sender in each is the grid and every point is measured
            // relative to it.
            MainGrid.MouseDown += OnMouseButtonDown;
            MainGrid.MouseUp += OnMouseButtonUp;
            MainGrid.MouseWheel += OnMouseWheelRotate;
            MainGrid.MouseMove += OnMouseMoving;
            // Each of these three events can change the handle or the pixel size, so each one
            // pushes the surface again.
            MainGrid.SizeChanged += (sender, e) => UpdateRenderSurface();
            RenderHost.IsVisibleChanged += (sender, e) => UpdateRenderSurface();
            DataContextChanged += (sender, e) => UpdateRenderSurface();
        }

        private DocumentVersionViewModel? Model => DataContext as DocumentVersionViewModel;

        private ToolManager? ToolManager => Model?.ToolManager;

        /// <summary>
        /// Hands the render surface to the CadImageViewModel: in window mode first the handle of
        /// RenderPanel, then the grid's size in physical pixels. The renderer starts once the size
        /// is known, and starts again with the handle after its fallback to window mode.
        /// </summary>
        private void UpdateRenderSurface()
        {
            var cadImage = Model?.CadImageViewModel;
            if (cadImage == null || cadImage.IsDisposed)
            {
                return;
            }

            if (cadImage.UseHwnd)
            {
                // The window exists only while the host is shown.
                if (!RenderHost.IsVisible)
                {
                    return;
                }

                // The handle is assigned only when it differs, so a resize with the same panel
                // leaves WindowHandle untouched.
                if (cadImage.WindowHandle != RenderPanel.Handle)
                {
                    cadImage.WindowHandle = RenderPanel.Handle;
                }
            }

            // Example: a grid of 800x600 device-independent units at 150% scaling gives DpiScaleX
            // 1.5 and a size of 1200x900 pixels.
            var scale = VisualTreeHelper.GetDpi(MainGrid);
            cadImage.Size = new Size(MainGrid.ActualWidth * scale.DpiScaleX, MainGrid.ActualHeight * scale.DpiScaleY);
        }

        private bool IsDocumentVersionReady()
        {
            if (DataContext is DocumentVersionViewModel model)
            {
                // A missing CadImageViewModel counts as loading through "?? true", so input stays
                // blocked until an image exists and has finished loading.
                return !(model.CadImageViewModel?.IsLoading ?? true);
            }
            return false;
        }


        /// <summary>
        /// Example: a position of (10, 20) at 125% scaling becomes (12.5, 25).
        /// </summary>
        private Point ScaledPoint(FrameworkElement sender, MouseEventArgs e)
        {
            var scale = VisualTreeHelper.GetDpi(sender);
            var pt = e.GetPosition(sender);
            return new Point(pt.X * scale.DpiScaleX, pt.Y * scale.DpiScaleY);
        }

        private void OnMouseButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is FrameworkElement frameworkElement && IsDocumentVersionReady())
            {
                // Focus moves to the grid so that keyboard input after a click reaches this
                // control.
                Keyboard.Focus(MainGrid);

                ToolManager?.OnMouseDown(frameworkElement, e, ScaledPoint(frameworkElement, e));
                e.Handled = true;
            }
        }

        private void OnMouseButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (sender is FrameworkElement frameworkElement && IsDocumentVersionReady())
            {
                // Read before OnMouseUp, which may end the drag; a null ToolManager gives null and
                // counts as not dragging.
                var wasDragging = ToolManager?.IsDragging;
                ToolManager?.OnMouseUp(frameworkElement, e, ScaledPoint(frameworkElement, e));
                if (wasDragging == true)
                {
                    e.Handled = true;
                }
                else if (e.ChangedButton == MouseButton.Right)
                {
                    // Only a right button release that ended no drag reaches this point.
                    Model?.EvaluateContextMenuInformation(ScaledPoint(frameworkElement, e));

                    // Handle event if "pro" feature is not licensed
                    // otherwise, the context menu might not open in the desired position
                    if (Model is DocumentVersionViewModel model && !model.IsCadContextMenu && !model.IsStampContextMenu)
                    {
                        // When neither a CAD nor a stamp context menu applies, the event stays
                        // unhandled only while the zoom window tool is active and the pro option
                        // is licensed.
                        if (!(ToolManager?.ActiveTool == ToolEnum.ZoomWindow && Model?.LicenseChecker.HasProOption == true))
                        {
                            e.Handled = true;
                        }
                    }
                }
            }
        }

        private void OnMouseWheelRotate(object sender, MouseWheelEventArgs e)
        {
            if (sender is FrameworkElement frameworkElement && IsDocumentVersionReady())
            {
                // Wheel and move events are never marked handled, so they keep routing after the
                // tool manager sees them.
                ToolManager?.OnMouseWheel(frameworkElement, e, ScaledPoint(frameworkElement, e));
            }
        }

        private void OnMouseMoving(object sender, MouseEventArgs e)
        {
            if (sender is FrameworkElement frameworkElement && IsDocumentVersionReady())
            {
                ToolManager?.OnMouseMove(frameworkElement, e, ScaledPoint(frameworkElement, e));
            }
        }
    }
}
