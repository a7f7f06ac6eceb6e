using System.Collections.Generic;
using Telvatec.Syretia.CrossCutting.DataModel;

namespace Telvatec.Syretia.Logic.Events
{
  /// <summary>
  /// Event message naming the characteristics that were deleted from a document version.
  /// </summary>
  public class CharacteristicDeletedEvent
  {
    public CharacteristicDeletedEvent(ICollection<Characteristic> characteristics, DocumentVersion documentVersion)
    {
      Characteristics = characteristics;
      DocumentVersion = documentVersion;
    }

    public ICollection<Characteristic> Characteristics { get; }

    public DocumentVersion DocumentVersion { get; }
  }
}
