namespace Telvatec.Syretia.CrossCutting.Common.Event
{
    /// <summary>
    /// Static helpers imported by the CAD commands.
    /// </summary>
    public static class EventAggregatorExtensions
    {
    }
}
