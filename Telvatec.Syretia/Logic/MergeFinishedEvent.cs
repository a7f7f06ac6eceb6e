/*
 * Get-only event payload linking a source characteristic and document version to a target pair,
 * created only when all four are non-null and carry a non-empty Id.
 */
using System;
using Telvatec.Syretia.CrossCutting.DataModel;

namespace Telvatec.Syretia.Logic
{
  public class MergeFinishedEvent
  {
    public MergeFinishedEvent(Characteristic sourceCharacteristic, DocumentVersion sourceDocumentVersion, Characteristic targetCharacteristic, DocumentVersion targetDocumentVersion)
    {
      // Checks run in parameter order, null before empty Id for each object, so the first bad
      // argument names the exception; nothing is assigned until every check passes.
      if(sourceCharacteristic == null)
      {
        throw new ArgumentNullException(nameof(sourceCharacteristic));
      }

      // An Id equal to Guid.Empty raises ArgumentException rather than ArgumentNullException, so
      // callers can tell the two failures apart.
      if(sourceCharacteristic.Id == Guid.Empty)
      {
        throw new ArgumentException("Id of sourceCharacteristic must not be empty", nameof(sourceCharacteristic));
      }

      if(sourceDocumentVersion == null)
      {
        throw new ArgumentNullException(nameof(sourceDocumentVersion));
      }

      if(sourceDocumentVersion.Id == Guid.Empty)
      {
        throw new ArgumentException("Id of sourceDocumentVersion must not be empty", nameof(sourceDocumentVersion));
      }

      if(targetCharacteristic == null)
      {
        throw new ArgumentNullException(nameof(targetCharacteristic));
      }

      if(targetCharacteristic.Id == Guid.Empty)
      {
        throw new ArgumentException("Id of targetCharacteristic must not be empty", nameof(targetCharacteristic));
      }

      if(targetDocumentVersion == null)
      {
        throw new ArgumentNullException(nameof(targetDocumentVersion));
      }

      if(targetDocumentVersion.Id == Guid.Empty)
      {
        throw new ArgumentException("Id of targetDocumentVersion must not be empty", nameof(targetDocumentVersion));
      }

      SourceCharacteristic = sourceCharacteristic;
      SourceDocumentVersion = sourceDocumentVersion;
      TargetCharacteristic = targetCharacteristic;
      TargetDocumentVersion = targetDocumentVersion;
    }

    public Characteristic SourceCharacteristic { get; }

    public Characteristic TargetCharacteristic { get; }

    public DocumentVersion SourceDocumentVersion { get; }

    public DocumentVersion TargetDocumentVersion { get; }
  }
}
