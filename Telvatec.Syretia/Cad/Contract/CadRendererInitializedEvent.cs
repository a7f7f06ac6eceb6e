/*
 * Names a renderer that became ready and its document; CadCommandContext makes that renderer its
 * active view when the document is its own.
 */
namespace Telvatec.Syretia.Cad.Contract
{
    /// <summary>
    /// The renderer is ready to draw.
    /// </summary>
    public class CadRendererInitializedEvent
    {
        public CadRendererInitializedEvent(ICadDocumentRenderer cadDocumentRenderer, ICadDocument cadDocument)
        {
            CadDocumentRenderer = cadDocumentRenderer;
            CadDocument = cadDocument;
        }

        public ICadDocumentRenderer CadDocumentRenderer { get; }

        public ICadDocument CadDocument { get; }
    }
}
