namespace Telvatec.Syretia.CrossCutting.Common
{
    /// <summary>
    /// Hands published events to the subscribers of their type.
    /// </summary>
    public interface IEventAggregator
    {
        /// <summary>
        /// Calls OnEventHandler of every subscriber that implements ISubscriber of the event's type.
        /// </summary>
        void PublishEvent<T>(T evt);

        /// <summary>
        /// Adds the subscriber for every ISubscriber&lt;T&gt; it implements.
        /// </summary>
        void SubscribeEvent(object subscriber);
    }
}
