using Telvatec.Syretia.CrossCutting.DataModel;

namespace Telvatec.Syretia.Logic.Events
{
  /// <summary>
  /// Event message naming the document version that was added.
  /// </summary>
  public class DocumentVersionAddedEvent
  {
    public DocumentVersionAddedEvent(DocumentVersion newDocumentVersion)
    {
      NewDocumentVersion = newDocumentVersion;
    }

    public DocumentVersion NewDocumentVersion { get; }
  }
}
