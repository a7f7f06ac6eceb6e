namespace Telvatec.Syretia.Cad.Contract
{
    /// <summary>
    /// The drawing of the document was changed.
    /// </summary>
    public class CadDocumentModifiedEvent
    {
        public CadDocumentModifiedEvent(ICadDocument cadDocument)
        {
            CadDocument = cadDocument;
        }

        public ICadDocument CadDocument { get; }
    }
}
