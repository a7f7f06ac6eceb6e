// Stand-in for the drawing database of a native CAD document. It keeps the file read into it, name and bytes; it holds no drawing.
namespace Telvatec.Syretia.Cad
{
    public unsafe struct CCadDatabase
    {
        internal OdString* m_pFileName;
        internal byte* m_pContent;
        internal int m_nContentLength;
        internal byte m_bModified;
    }
}
