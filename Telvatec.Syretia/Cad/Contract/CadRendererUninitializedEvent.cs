/*
 * Names a renderer that stopped and its document; CadCommandContext then returns its active view
 * to its own renderer, whichever renderer of that document stopped.
 */
namespace Telvatec.Syretia.Cad.Contract
{
    /// <summary>
    /// The renderer has stopped drawing.
    /// </summary>
    public class CadRendererUninitializedEvent
    {
        public CadRendererUninitializedEvent(ICadDocumentRenderer cadDocumentRenderer, ICadDocument cadDocument)
        {
            CadDocumentRenderer = cadDocumentRenderer;
            CadDocument = cadDocument;
        }

        public ICadDocumentRenderer CadDocumentRenderer { get; }

        public ICadDocument CadDocument { get; }
    }
}
