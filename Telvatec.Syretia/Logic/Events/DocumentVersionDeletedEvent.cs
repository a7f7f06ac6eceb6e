using Telvatec.Syretia.CrossCutting.DataModel;

namespace Telvatec.Syretia.Logic.Events
{
  /// <summary>
  /// Event message naming the document version that was deleted.
  /// </summary>
  public class DocumentVersionDeletedEvent
  {
    public DocumentVersionDeletedEvent(DocumentVersion deletedDocumentVersion)
    {
      DeletedDocumentVersion = deletedDocumentVersion;
    }

    public DocumentVersion DeletedDocumentVersion { get; }
  }
}
