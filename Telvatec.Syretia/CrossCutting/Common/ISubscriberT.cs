namespace Telvatec.Syretia.CrossCutting.Common
{
    /// <summary>
    /// Receives the events of type T published after the subscriber has subscribed.
    /// </summary>
    public interface ISubscriber<T> : ISubscriber
    {
        void OnEventHandler(T e);
    }
}
