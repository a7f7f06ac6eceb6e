namespace Telvatec.Syretia.CrossCutting.Common
{
    /// <summary>
    /// A long task has started; the progress display shows the message of the key.
    /// </summary>
    public class ProgramProgressStartEvent
    {
        public ProgramProgressStartEvent(string messageKey)
        {
            MessageKey = messageKey;
        }

        /// <summary>
        /// Key of the message in the UIResources.
        /// </summary>
        public string MessageKey { get; }
    }
}
