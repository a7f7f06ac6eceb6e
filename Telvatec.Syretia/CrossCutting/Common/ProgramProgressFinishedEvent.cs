/*
 * Signals that a running task has ended, with an optional message.
 */
namespace Telvatec.Syretia.CrossCutting.Common
{
    /// <summary>
    /// The running task has ended.
    /// </summary>
    public class ProgramProgressFinishedEvent
    {
        /// <summary>
        /// Chains with an empty message, so Message is not null.
        /// </summary>
        public ProgramProgressFinishedEvent()
            : this(string.Empty)
        {
        }

        public ProgramProgressFinishedEvent(string message)
        {
            Message = message;
        }

        public string Message { get; }
    }
}
