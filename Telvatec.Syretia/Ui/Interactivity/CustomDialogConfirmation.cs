using Telvatec.Syretia.Ui.Interactivity.Contract;

namespace Telvatec.Syretia.Ui.Interactivity
{
    /// <summary>
    /// A view model shown as a dialog and the result it was closed with.
    /// </summary>
    public class CustomDialogConfirmation : ICustomDialogConfirmation
    {
        public IResultDialog Content { get; set; }

        /// <summary>
        /// True for OK, false for cancel, null while the dialog is open.
        /// </summary>
        public bool? DialogResult { get; set; }
    }
}
