/*
 * Factory contract that builds a tree renderer showing one cad document's structure.
 */
namespace Telvatec.Syretia.Cad.Contract
{
    public interface ICadDocumentTreeRendererFactory
    {
        ICadDocumentTreeRenderer CreateCadDocumentTreeRenderer(ICadDocument cadDocument);
    }
}
