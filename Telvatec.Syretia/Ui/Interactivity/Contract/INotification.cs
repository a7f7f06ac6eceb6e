namespace Telvatec.Syretia.Ui.Interactivity.Contract
{
    /// <summary>
    /// A notification shown to the user.
    /// </summary>
    public interface INotification
    {
    }
}
