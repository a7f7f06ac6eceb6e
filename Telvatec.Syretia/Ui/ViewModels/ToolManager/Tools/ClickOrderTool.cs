/*
 * Renumbers characteristics by clicks: each left click picks the stamp under the cursor into this
 * tool's own selection set, and the handle of the first picked stamp is passed to the
 * characteristic logic for the current document version. Any exception raised while renumbering is
 * shown in a dialog instead of being rethrown.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Telvatec.Syretia.CrossCutting.DataClasses;
using Telvatec.Syretia.Logic.CadCommands.Contract;
using Telvatec.Syretia.Ui.SharedViews;

namespace Telvatec.Syretia.Ui.ViewModels.ToolManager.Tools
{
    /// <summary>
    /// Tool that renumbers characteristics in click order, one stamp per click, and stays active
    /// between clicks.
    /// </summary>
    public class ClickOrderTool : ToolBase
    {
        /// <summary>
        /// Selection set name used only by this tool's picks, so they stay apart from other tools'
        /// sets.
        /// </summary>
        private readonly string _clickOrderSelectionSet = "ClickOrder";
        public override Cursor Cursor => TelvatecCursors.PointingHand;

        private void RenumberStamp(System.Collections.Generic.ICollection<Logic.CadCommands.Contract.CadSelectedItem> result)
        {
            if (!IsStartCommandOk)
            {
                return;
            }

            try
            {
                // Only the first picked stamp counts; a click on empty space returns no item and
                // changes nothing.
                var selectedItem = result?.FirstOrDefault();
                if (selectedItem?.Handle != null)
                {
                    CharacteristicLogic.RenumberClickOrder(DocumentVersionViewModel.DocumentVersion, selectedItem.Handle);
                }
            }
            catch (Exception e)
            {
                // The exception is not rethrown, so the tool stays active for the next click.
                DialogService.ShowExceptionDialog(e);
            }
        }

        public override void OnMouseLeftSingleClick(Point position, ModifierKeys modifiers)
        {
            if (!IsStartCommandOk)
            {
                return;
            }

            // The screen point is converted to world coordinates before the CAD stamp selection
            // runs.
            var result = CadCommands.CharacteristicStampSelect(SelectFunctionEnum.MouseClick, SelectOptionFlags.SelectAll, _clickOrderSelectionSet, ScreenToWorldCoordinates(position));
            RenumberStamp(result);
        }

        /// <summary>
        /// The name is taken from the ToolEnum member, so it matches that enum value's text.
        /// </summary>
        public override string Name => ToolEnum.ClickOrder.ToString();

        public override bool IsCursorStacked => true;
    }
}
