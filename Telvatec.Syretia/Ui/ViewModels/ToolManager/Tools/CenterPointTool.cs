/*
 * One-shot tool: a left click renumbers the characteristics of the current document version
 * clockwise around the clicked point, converted to world coordinates, and then ends the tool.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Telvatec.Syretia.CrossCutting.DataClasses;
using Telvatec.Syretia.Ui.SharedViews;

namespace Telvatec.Syretia.Ui.ViewModels.ToolManager.Tools
{
    public class CenterPointTool : ToolBase
    {
        public override Cursor Cursor => TelvatecCursors.Cross;

        public override void OnMouseLeftSingleClick(Point position, ModifierKeys modifiers)
        {
            if (!IsStartCommandOk)
            {
                return;
            }

            // SetToolFinished sits in finally so the tool ends after a single click even when
            // renumbering throws; the exception itself is discarded.
            try
            {
                CharacteristicLogic.RenumberClockwise(DocumentVersionViewModel.DocumentVersion, ScreenToWorldCoordinates(position));
            }
            catch (Exception)
            {
            }
            finally
            {
                SetToolFinished();
            }
        }

        public override string Name => ToolEnum.CenterPoint.ToString();

        public override bool IsCursorStacked => true;
    }
}
