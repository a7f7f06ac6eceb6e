namespace Telvatec.Syretia.Cad.Contract
{
    /// <summary>
    /// A file was read into the document.
    /// </summary>
    public class CadDocumentFileOpenedEvent
    {
        public CadDocumentFileOpenedEvent(ICadDocument cadDocument)
        {
            CadDocument = cadDocument;
        }

        public ICadDocument CadDocument { get; }
    }
}
