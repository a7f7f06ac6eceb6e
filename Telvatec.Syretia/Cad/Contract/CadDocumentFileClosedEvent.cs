namespace Telvatec.Syretia.Cad.Contract
{
    /// <summary>
    /// The file of the document was closed.
    /// </summary>
    public class CadDocumentFileClosedEvent
    {
        public CadDocumentFileClosedEvent(ICadDocument cadDocument)
        {
            CadDocument = cadDocument;
        }

        public ICadDocument CadDocument { get; }
    }
}
