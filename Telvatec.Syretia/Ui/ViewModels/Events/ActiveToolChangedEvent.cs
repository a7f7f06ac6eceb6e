using Telvatec.Syretia.CrossCutting.DataClasses;

namespace Telvatec.Syretia.Ui.ViewModels.Events
{
    /// <summary>
    /// Raised by the tool manager when another tool became active.
    /// </summary>
    public class ActiveToolChangedEvent
    {
        public ActiveToolChangedEvent(ToolEnum activeTool)
        {
            ActiveTool = activeTool;
        }

        public ToolEnum ActiveTool { get; }
    }
}
