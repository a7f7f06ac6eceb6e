/*
 * Get-only payload of characteristics and a target document version, rejecting a null collection
 * and a null or empty-Id target.
 */
using System;
using System.Collections.Generic;
using Telvatec.Syretia.CrossCutting.DataModel;

namespace Telvatec.Syretia.Logic
{
  public class TransferFinishedEvent
  {
    public TransferFinishedEvent(ICollection<Characteristic> characteristics, DocumentVersion targetDocumentVersion)
    {
      if(targetDocumentVersion == null)
      {
        throw new ArgumentNullException(nameof(targetDocumentVersion));
      }

      if(targetDocumentVersion.Id == Guid.Empty)
      {
        throw new ArgumentException("Id of targetDocumentVersion must not be empty", nameof(targetDocumentVersion));
      }

      // Checked after the target, so when both are invalid the target's error is reported; an
      // empty collection is accepted.
      Characteristics = characteristics ?? throw new ArgumentNullException(nameof(characteristics));
      TargetDocumentVersion = targetDocumentVersion;
    }

    public ICollection<Characteristic> Characteristics { get; }

    public DocumentVersion TargetDocumentVersion { get; }

  }
}
