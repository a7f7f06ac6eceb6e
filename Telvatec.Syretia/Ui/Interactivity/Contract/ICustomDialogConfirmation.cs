namespace Telvatec.Syretia.Ui.Interactivity.Contract
{
    /// <summary>
    /// The outcome of a custom dialog: true for OK, false for cancel, null while it is open.
    /// </summary>
    public interface ICustomDialogConfirmation
    {
        bool? DialogResult { get; }
    }
}
