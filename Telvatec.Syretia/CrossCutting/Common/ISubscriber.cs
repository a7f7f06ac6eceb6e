namespace Telvatec.Syretia.CrossCutting.Common
{
    /// <summary>
    /// Marks a class that receives events of the event aggregator.
    /// </summary>
    public interface ISubscriber
    {
    }
}
