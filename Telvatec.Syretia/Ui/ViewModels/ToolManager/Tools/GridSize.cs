namespace Telvatec.Syretia.Ui.ViewModels.ToolManager.Tools
{
    /// <summary>
    /// The grid the stamps snap to; None places them freely.
    /// </summary>
    public enum GridSize
    {
        None
    }
}
