/*
 * Immutable payload holding a Characteristic with a source and a target DocumentVersion. The
 * constructor throws ArgumentNullException for any null argument and ArgumentException for a
 * version whose Id is Guid.Empty. Subscribers can therefore rely on all three values being set and
 * both versions having non-empty ids.
 */
using Telvatec.Syretia.CrossCutting.DataModel;

using System;

namespace Telvatec.Syretia.Ui.ViewModels.Events
{
    public class MergeSelectionEvent
    {
        public MergeSelectionEvent(Characteristic sourceCharacteristic, DocumentVersion sourceDocumentVersion, DocumentVersion targetDocumentVersion)
        {
            SourceCharacteristic = sourceCharacteristic ?? throw new ArgumentNullException(nameof(sourceCharacteristic));
            SourceDocumentVersion = sourceDocumentVersion ?? throw new ArgumentNullException(nameof(sourceDocumentVersion));
            TargetDocumentVersion = targetDocumentVersion ?? throw new ArgumentNullException(nameof(targetDocumentVersion));

            // The id checks run only after all null checks pass, so a null argument is reported
            // before an empty id.
            if (SourceDocumentVersion.Id == Guid.Empty)
            {
                throw new ArgumentException("Id of sourceDocumentVersion must not be empty", nameof(sourceDocumentVersion));
            }

            if (TargetDocumentVersion.Id == Guid.Empty)
            {
                throw new ArgumentException("Id of targetDocumentVersion must not be empty", nameof(targetDocumentVersion));
            }
        }

        public Characteristic SourceCharacteristic { get; }

        public DocumentVersion SourceDocumentVersion { get; }

        public DocumentVersion TargetDocumentVersion { get; }
    }
}
