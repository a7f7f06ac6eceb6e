/*
 * Makes the left mouse button stand in for the middle one. Left button down and up are forwarded
 * to the base class's middle-button handlers, so a left-button drag gets whatever the base class
 * does for the middle button. The tool shows a grab-hand cursor and does not stack it.
 */
using System.Windows;
using System.Windows.Input;
using Telvatec.Syretia.CrossCutting.DataClasses;
using Telvatec.Syretia.Ui.SharedViews;
using Telvatec.Syretia.Ui.ViewModels.BaseClasses;

namespace Telvatec.Syretia.Ui.ViewModels.ToolManager.Tools
{
    public class MoveDocumentTool : ToolBase
    {
        public override string Name
        {
            get { return ToolEnum.VersionDrag.ToString(); }
        }

        public override Cursor Cursor
        {
            get { return TelvatecCursors.GrabHand; }
        }

        public override bool IsCursorStacked
        {
            get { return false; }
        }

        public override void OnMouseLeftButtonDown(Point position, ModifierKeys modifiers)
        {
            base.OnMouseMiddleButtonDown(position, modifiers);
        }

        public override void OnMouseLeftButtonUp(Point position, ModifierKeys modifiers)
        {
            base.OnMouseMiddleButtonUp(position, modifiers);
        }
    }
}
