/*
 * Holds the passed collection of characteristics by reference in a get-only property, so later
 * changes to it remain visible.
 */
using System.Collections.Generic;
using Telvatec.Syretia.CrossCutting.DataModel;

namespace Telvatec.Syretia.Logic
{
  public class CharacteristicsUpdatedEvent
  {
    public CharacteristicsUpdatedEvent(ICollection<Characteristic> characteristics)
    {
      Characteristics = characteristics;
    }

    public ICollection<Characteristic> Characteristics { get; }
  }
}
