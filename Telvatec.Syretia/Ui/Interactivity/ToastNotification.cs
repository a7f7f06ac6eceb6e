using Telvatec.Syretia.Ui.Interactivity.Contract;

namespace Telvatec.Syretia.Ui.Interactivity
{
    /// <summary>
    /// A message shown for a while without asking anything.
    /// </summary>
    public class ToastNotification : IToastNotification
    {
        public object Content { get; set; }

        /// <summary>
        /// How long the message stays, in milliseconds.
        /// </summary>
        public int Timeout { get; set; }
    }
}
