using Telvatec.Syretia.Ui.Interactivity.Contract;

namespace Telvatec.Syretia.Ui.Interactivity
{
    /// <summary>
    /// A question for the user and the answer. Button texts that are null keep the default texts.
    /// </summary>
    public class Confirmation : Notification, IConfirmation
    {
        public string YesButtonText { get; set; }

        public string NoButtonText { get; set; }

        public string AbortButtonText { get; set; }

        /// <summary>
        /// True for yes or OK, false for no, null for abort or a closed window.
        /// </summary>
        public bool? Confirmed { get; set; }
    }
}
