/*
 * Bundles added characteristics with a document version and a CharacteristicsAddedEventSourceEnum
 * value, storing all three as given in get-only properties without any checks, so null values pass
 * through.
 */
using System.Collections.Generic;
using Telvatec.Syretia.CrossCutting.DataModel;

namespace Telvatec.Syretia.Logic
{
  public class CharacteristicsAddedEvent
  {
    public CharacteristicsAddedEvent(ICollection<Characteristic> addedCharacteristics, DocumentVersion documentVersion, CharacteristicsAddedEventSourceEnum source)
    {
      AddedCharacteristics = addedCharacteristics;
      DocumentVersion = documentVersion;
      Source = source;
    }

    public ICollection<Characteristic> AddedCharacteristics { get; }

    public DocumentVersion DocumentVersion { get; }

    public CharacteristicsAddedEventSourceEnum Source { get; }
  }
}
