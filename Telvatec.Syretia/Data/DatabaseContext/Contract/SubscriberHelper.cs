using Telvatec.Syretia.CrossCutting.Common;

namespace Telvatec.Syretia.Data.DatabaseContext.Contract
{
    /// <summary>
    /// Passes the saves of the database contexts on as HasUnsavedChangesEvent. The contexts work on
    /// the temporary copy of the project, so every written row is a change not yet saved to the
    /// project file.
    /// </summary>
    public class SubscriberHelper : ISubscriberHelper
    {
        private readonly IEventAggregator _eventAggregator;

        public SubscriberHelper(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        /// <summary>
        /// A save that wrote no rows changes nothing and sends no event.
        /// </summary>
        public void DatabaseModified(int changes)
        {
            if (changes > 0)
            {
                _eventAggregator.PublishEvent(new HasUnsavedChangesEvent());
            }
        }
    }
}
