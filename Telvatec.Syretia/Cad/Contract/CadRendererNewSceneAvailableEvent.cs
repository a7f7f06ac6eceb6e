namespace Telvatec.Syretia.Cad.Contract
{
    /// <summary>
    /// The renderer has a new scene to show.
    /// </summary>
    public class CadRendererNewSceneAvailableEvent
    {
        public CadRendererNewSceneAvailableEvent(ICadDocumentRenderer cadDocumentRenderer, ICadDocument cadDocument)
        {
            CadDocumentRenderer = cadDocumentRenderer;
            CadDocument = cadDocument;
        }

        public ICadDocumentRenderer CadDocumentRenderer { get; }

        public ICadDocument CadDocument { get; }
    }
}
