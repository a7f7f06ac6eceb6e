using System.Collections.Generic;
using Telvatec.Syretia.CrossCutting.DataModel;

namespace Telvatec.Syretia.Logic.Events
{
  /// <summary>
  /// Event message for stamps that changed; the collection is stored as given.
  /// </summary>
  public class StampUpdatedEvent
  {
    public StampUpdatedEvent(ICollection<Stamp> stamps)
    {
      Stamps = stamps;
    }

    public ICollection<Stamp> Stamps { get; }
  }
}
