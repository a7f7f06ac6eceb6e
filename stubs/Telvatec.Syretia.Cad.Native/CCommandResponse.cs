// Stand-in for the native answer of the CAD system to one command (CCommandResponse).
namespace Telvatec.Syretia.Cad
{
    public unsafe struct CCommandResponse
    {
        internal int m_nResult;
        internal OdString* m_pMessage;
        internal OdString* m_pJsonResult;
    }
}
