/*
 * Zooms the viewer to the rectangle between the start of a left drag and the release of the left
 * button. OnStartDrag stores the start point in world coordinates, and OnMouseLeftButtonUp pairs
 * it with the release point and clears it afterwards. When a synced document with a native
 * database is present, the zoom goes to that document and a view update is published for it;
 * otherwise it goes to the main viewer.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Telvatec.Syretia.Cad.Contract;
using Telvatec.Syretia.CrossCutting.DataClasses;
using Telvatec.Syretia.Ui.SharedViews;

namespace Telvatec.Syretia.Ui.ViewModels.ToolManager.Tools
{
    /// <summary>
    /// Zooms to the window that a left drag spans. Synced compare views follow.
    /// </summary>
    public class ZoomWindowTool : ToolBase
    {
        /// <summary>
        /// Null while no left drag is in progress, so a button release without a drag does nothing.
        /// </summary>
        private Point3D _firstPoint;

        public override string Name => ToolEnum.ZoomWindow.ToString();

        public override Cursor Cursor => TelvatecCursors.Cross;

        public override bool IsCursorStacked => false;

        public override void OnStartDrag(Point startPoint, MouseButton mouseDownKey, ModifierKeys modifiers)
        {
            if (!IsStartCommandOk || mouseDownKey != MouseButton.Left)
            {
                return;
            }

            _firstPoint = ScreenToWorldCoordinates(startPoint);
        }

        public override void OnMouseLeftButtonUp(Point position, ModifierKeys modifiers)
        {
            if (!IsStartCommandOk || _firstPoint == null)
            {
                return;
            }

            var secondPoint = ScreenToWorldCoordinates(position);
            // A zero database pointer counts as having no synced document, and the main viewer is
            // zoomed instead.
            if (SyncedDocument != null && SyncedDocument.NativeDatabasePtr != IntPtr.Zero)
            {
                CadCommands.ViewerZoomWindowSyncedDocument(SyncedDocument.NativeDatabasePtr, _firstPoint, secondPoint);
                PublishEvent(new CadDocumentViewUpdateRequiredEvent(SyncedDocument, false));
            }
            else
            {
                CadCommands.ViewerZoomWindow(_firstPoint, secondPoint);
            }

            // Cleared so that the next release without a new drag is ignored.
            _firstPoint = null;
        }
    }
}
