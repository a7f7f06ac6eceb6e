using System;
using System.Collections.Generic;
using System.Linq;

namespace Telvatec.Syretia.CrossCutting.Common
{
    /// <summary>
    /// Delivers each event synchronously, on the publishing thread, to the subscribers in the order
    /// they subscribed. A subscriber added twice still gets each event once. It is held weakly, so
    /// one that the program lets go stops receiving.
    /// </summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly List<WeakReference> _subscribers = new List<WeakReference>();

        public void PublishEvent<T>(T evt)
        {
            List<ISubscriber<T>> receivers;
            lock (_subscribers)
            {
                _subscribers.RemoveAll(s => !s.IsAlive);
                receivers = _subscribers.Select(s => s.Target).OfType<ISubscriber<T>>().ToList();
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
                if (!_subscribers.Any(s => ReferenceEquals(s.Target, subscriber)))
                {
                    _subscribers.Add(new WeakReference(subscriber));
                }
            }
        }
    }
}
