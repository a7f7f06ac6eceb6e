using System.Collections.Generic;
using System.Linq;

namespace Telvatec.Syretia.CrossCutting.Common
{
    /// <summary>
    /// Delivers each event synchronously, on the publishing thread, to the subscribers in the order
    /// they subscribed. A subscriber added twice still gets each event once.
    /// </summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly List<object> _subscribers = new List<object>();

        public void PublishEvent<T>(T evt)
        {
            List<ISubscriber<T>> receivers;
            lock (_subscribers)
            {
                receivers = _subscribers.OfType<ISubscriber<T>>().ToList();
            }

            foreach (var receiver in receivers)
            {
                receiver.OnEventHandler(evt);
            }
        }

        public void SubscribeEvent(object subscriber)
        {
            lock (_subscribers)
            {
                if (!_subscribers.Any(s => ReferenceEquals(s, subscriber)))
                {
                    _subscribers.Add(subscriber);
                }
            }
        }
    }
}
