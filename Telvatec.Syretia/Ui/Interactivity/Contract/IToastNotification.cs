namespace Telvatec.Syretia.Ui.Interactivity.Contract
{
    /// <summary>
    /// A notification that disappears by itself after its time.
    /// </summary>
    public interface IToastNotification
    {
    }
}
