namespace Telvatec.Syretia.Ui.Interactivity.Contract
{
    /// <summary>
    /// The answer to a confirmation: true for yes or OK, false for no, null for abort.
    /// </summary>
    public interface IConfirmation
    {
        bool? Confirmed { get; }
    }
}
