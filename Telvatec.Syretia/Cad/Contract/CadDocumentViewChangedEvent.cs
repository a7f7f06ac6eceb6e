namespace Telvatec.Syretia.Cad.Contract
{
    /// <summary>
    /// The view of the document has changed.
    /// </summary>
    public class CadDocumentViewChangedEvent
    {
        public CadDocumentViewChangedEvent(ICadDocument cadDocument, bool syncedView)
        {
            CadDocument = cadDocument;
            SyncedView = syncedView;
        }

        public ICadDocument CadDocument { get; }

        /// <summary>
        /// Gets whether the view of the synced document is meant.
        /// </summary>
        public bool SyncedView { get; }
    }
}
