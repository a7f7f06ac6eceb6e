/*
 * Factory contract that builds a renderer drawing the given cad document.
 */
namespace Telvatec.Syretia.Cad.Contract
{
    public interface ICadDocumentRendererFactory
    {
        ICadDocumentRenderer CreateCadDocumentRenderer(ICadDocument cadDocument);
    }
}
