/*
 * Event payload holding a document version Guid in a settable property; Guid.Empty is not
 * rejected.
 */
using System;

namespace Telvatec.Syretia.Ui.ViewModels.Events
{
    public class OpenDocumentVersionEvent
    {
        public OpenDocumentVersionEvent(Guid guid)
        {
            DocumentVersionId = guid;
        }

        public Guid DocumentVersionId { get; set; }
    }

}
