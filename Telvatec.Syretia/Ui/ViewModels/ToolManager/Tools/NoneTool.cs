using Telvatec.Syretia.CrossCutting.DataClasses;

namespace Telvatec.Syretia.Ui.ViewModels.ToolManager.Tools
{
    /// <summary>
    /// The tool that is active while no other is: a click selects characteristics and stamps may
    /// be dragged. Every finished tool falls back to it.
    /// </summary>
    public class NoneTool : ToolBase
    {
        public override string Name => ToolEnum.None.ToString();

        public override bool IsCursorStacked => false;

        protected override bool CanDragStamps => true;
    }
}
