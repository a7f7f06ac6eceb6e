using Telvatec.Syretia.CrossCutting.DataModel;

namespace Telvatec.Syretia.Logic.Events
{
  /// <summary>
  /// Event message naming the stamp that was removed.
  /// </summary>
  public class StampRemovedEvent
  {
    public StampRemovedEvent(Stamp stamp)
    {
      Stamp = stamp;
    }

    public Stamp Stamp { get; }
  }
}
