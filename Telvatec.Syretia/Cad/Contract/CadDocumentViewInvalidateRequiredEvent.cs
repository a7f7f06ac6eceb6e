namespace Telvatec.Syretia.Cad.Contract
{
    /// <summary>
    /// The view of the document must be drawn again.
    /// </summary>
    public class CadDocumentViewInvalidateRequiredEvent
    {
        public CadDocumentViewInvalidateRequiredEvent(ICadDocument cadDocument, bool syncedView)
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
