using System.Windows;
using Telvatec.Syretia.Ui.Interactivity.Contract;

namespace Telvatec.Syretia.Ui.Interactivity
{
    /// <summary>
    /// A message for the user: its content, title, buttons and icon.
    /// </summary>
    public class Notification : INotification
    {
        public object Content { get; set; }

        public string Title { get; set; }

        public MessageBoxButtonEnum MessageBoxButton { get; set; }

        public MessageBoxImage MessageBoxImage { get; set; }

        /// <summary>
        /// The state of the "don't show again" box; null shows no such box.
        /// </summary>
        public bool? DontShowAgain { get; set; }
    }
}
