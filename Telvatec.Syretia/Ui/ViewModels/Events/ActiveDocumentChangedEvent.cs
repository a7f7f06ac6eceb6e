/*
 * Event payload naming the newly active workspace document; it is fixed at construction, and null
 * is stored as given.
 */
using Telvatec.Syretia.Ui.ViewModels.BaseClasses;

namespace Telvatec.Syretia.Ui.ViewModels.Events
{
    public class ActiveDocumentChangedEvent
    {
        public ActiveDocumentChangedEvent(WorkspaceDocumentViewModel newDocument)
        {
            NewDocument = newDocument;
        }

        public WorkspaceDocumentViewModel NewDocument { get; }
    }
}
