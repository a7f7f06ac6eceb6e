using System.Collections.Generic;
using Telvatec.Syretia.CrossCutting.DataModel;

namespace Telvatec.Syretia.Logic.Events
{
  /// <summary>
  /// Event message for characteristics that were renumbered; the collection is stored as given.
  /// </summary>
  public class CharacteristicNumberUpdatedEvent
  {
    public CharacteristicNumberUpdatedEvent(ICollection<Characteristic> characteristics)
    {
      Characteristics = characteristics;
    }

    public ICollection<Characteristic> Characteristics { get; }
  }
}
