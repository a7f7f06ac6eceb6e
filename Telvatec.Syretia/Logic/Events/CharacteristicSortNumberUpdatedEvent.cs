using System.Collections.Generic;
using Telvatec.Syretia.CrossCutting.DataModel;

namespace Telvatec.Syretia.Logic.Events
{
  /// <summary>
  /// Event message for characteristics whose sort number changed, with the part of the list to keep in view.
  /// </summary>
  public class CharacteristicSortNumberUpdatedEvent
  {
    public CharacteristicSortNumberUpdatedEvent(ICollection<Characteristic> characteristics, PresentationMode mode)
    {
      Characteristics = characteristics;
      Mode = mode;
    }

    public ICollection<Characteristic> Characteristics { get; }

    public PresentationMode Mode { get; }
  }
}
