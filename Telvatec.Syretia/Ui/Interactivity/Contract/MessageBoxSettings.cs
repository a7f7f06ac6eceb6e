using System.Windows;

namespace Telvatec.Syretia.Ui.Interactivity.Contract
{
    /// <summary>
    /// The text, title and icon of a message dialog.
    /// </summary>
    public class MessageBoxSettings
    {
        public string Message { get; set; }

        public string DialogTitle { get; set; }

        public MessageBoxImage Icon { get; set; }

        /// <summary>
        /// The state of a "don't show again" box; null shows no such box.
        /// </summary>
        public bool? DontShowAgainSetting { get; set; }
    }
}
