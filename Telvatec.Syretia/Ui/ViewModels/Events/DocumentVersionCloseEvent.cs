using Telvatec.Syretia.CrossCutting.DataModel;

namespace Telvatec.Syretia.Ui.ViewModels.Events
{
    /// <summary>
    /// Asks the workspace to close the document pane of the document version.
    /// </summary>
    public class DocumentVersionCloseEvent
    {
        public DocumentVersionCloseEvent(DocumentVersion documentVersion)
        {
            DocumentVersion = documentVersion;
        }

        public DocumentVersion DocumentVersion { get; }
    }
}
