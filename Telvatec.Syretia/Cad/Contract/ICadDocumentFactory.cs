/*
 * Factory contract for cad documents, which are IDisposable and need disposing.
 */
namespace Telvatec.Syretia.Cad.Contract
{
    public interface ICadDocumentFactory
    {
        ICadDocument CreateCadDocument();
    }
}
