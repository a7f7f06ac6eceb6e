using Telvatec.Syretia.CrossCutting.DataModel;

namespace Telvatec.Syretia.Ui.ViewModels.Events
{
    /// <summary>
    /// Asks the workspace to open the document version as a document pane, or to activate it when
    /// it is open already.
    /// </summary>
    public class DocumentVersionOpenEvent
    {
        public DocumentVersionOpenEvent(DocumentVersion documentVersion)
        {
            DocumentVersion = documentVersion;
        }

        public DocumentVersion DocumentVersion { get; }
    }
}
