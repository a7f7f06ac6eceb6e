namespace Telvatec.Syretia.Ui.ViewModels.Interfaces
{
    /// <summary>
    /// An item of a settings list that is marked for deletion and removed when the settings are
    /// saved.
    /// </summary>
    public interface IDeletePending
    {
        bool IsDeletionPending { get; set; }
    }
}
