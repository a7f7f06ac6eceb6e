namespace Telvatec.Syretia.Data.DatabaseContext.Contract
{
    /// <summary>
    /// Published when the open project holds changes that are not yet saved to the project file.
    /// </summary>
    public class HasUnsavedChangesEvent
    {
    }
}
