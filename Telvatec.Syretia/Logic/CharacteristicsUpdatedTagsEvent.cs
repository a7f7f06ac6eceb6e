/*
 * Holds a characteristic collection by reference; the setter is private and only the constructor
 * assigns it, with no null check.
 */
using System.Collections.Generic;
using Telvatec.Syretia.CrossCutting.DataModel;

namespace Telvatec.Syretia.Logic
{
  public class CharacteristicsUpdatedTagsEvent
  {
    public CharacteristicsUpdatedTagsEvent(ICollection<Characteristic> characteristics)
    {
      Characteristics = characteristics;
    }

    public ICollection<Characteristic> Characteristics { get; private set; }
  }
}
