/*
 * Pairs a document version with a characteristic collection in get-only properties, storing both
 * references as given without checks, so null passes through.
 */
using System.Collections.Generic;
using Telvatec.Syretia.CrossCutting.DataModel;

namespace Telvatec.Syretia.Logic
{
  public class SelectedCharacteristicsChangedEvent
  {
    public SelectedCharacteristicsChangedEvent(DocumentVersion documentVersion, ICollection<Characteristic> selectedCharacteristics)
    {
      DocumentVersion = documentVersion;
      SelectedCharacteristics = selectedCharacteristics;
    }
    
    public DocumentVersion DocumentVersion { get; }
    
    public ICollection<Characteristic> SelectedCharacteristics { get; }
  }
}
