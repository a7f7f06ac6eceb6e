/*
 * Handles selection drags: the base drag handling always runs first and, with CanDragStamps true,
 * may act on stamps. A left drag that does not start over a stamp then selects characteristics
 * from the drag start to its end.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Telvatec.Syretia.CrossCutting.DataClasses;
using Telvatec.Syretia.Logic;
using Telvatec.Syretia.Logic.CadCommands.Contract;
using Telvatec.Syretia.Ui.Interactivity.Contract;
using Telvatec.Syretia.Ui.SharedViews;
using Ninject;

namespace Telvatec.Syretia.Ui.ViewModels.ToolManager.Tools
{
    public class SelectionTool : ToolBase
    {
        public override string Name
        {
            get { return ToolEnum.Selecting.ToString(); }
        }

        public override bool IsCursorStacked
        {
            get { return false; }
        }

        protected override bool CanDragStamps
        {
            get { return true; }
        }

        public override void OnStartDrag(Point startPoint, MouseButton mouseDownKey, ModifierKeys modifiers)
        {
            if (!IsStartCommandOk)
            {
                return;
            }

            // Runs for every mouse button; the tool's own selection is added only for left drags
            // that are not over a stamp.
            base.OnStartDrag(startPoint, mouseDownKey, modifiers);
            if (IsAboveStamp || mouseDownKey != MouseButton.Left)
            {
                return;
            }

            try
            {
                SelectCharacteristics(SelectFunctionEnum.MouseClickDragToEnd, modifiers, startPoint);
            }
            catch (Exception)
            {
                // If the selection throws, the drag start point is handed to SetPoint instead of
                // the exception propagating.
                SetPoint(startPoint);
            }
        }
    }
}
