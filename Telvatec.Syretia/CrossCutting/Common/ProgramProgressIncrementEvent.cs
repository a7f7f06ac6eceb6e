namespace Telvatec.Syretia.CrossCutting.Common
{
    /// <summary>
    /// The running task has come further.
    /// </summary>
    public class ProgramProgressIncrementEvent
    {
        public ProgramProgressIncrementEvent(double percentProcessed)
        {
            PercentProcessed = percentProcessed;
        }

        /// <summary>
        /// Progress as the share of the current of the total steps.
        /// </summary>
        public ProgramProgressIncrementEvent(int current, int total)
            : this(100.0 * current / total)
        {
        }

        /// <summary>
        /// Percent done; NaN if unknown.
        /// </summary>
        public double PercentProcessed { get; }
    }
}
