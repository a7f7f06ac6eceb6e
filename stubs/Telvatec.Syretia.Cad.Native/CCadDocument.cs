// Stand-in for the native document object of the CAD system (CCadDocument): its database and the callbacks the document wrapper registers.
using System;

namespace Telvatec.Syretia.Cad
{
    public unsafe struct CCadDocument
    {
        internal CCadKernel* m_pKernel;
        internal CCadDatabase* m_pDatabase;
        internal IntPtr m_pfnProgressStart;
        internal IntPtr m_pfnProgressIncrement;
        internal IntPtr m_pfnProgressFinished;
        internal IntPtr m_pfnWarning;
        internal IntPtr m_pfnFileOpened;
        internal IntPtr m_pfnFileClosed;
        internal IntPtr m_pfnModified;
        internal IntPtr m_pfnGetShxFontFileName;
        internal IntPtr m_pfnFontReplaced;
    }
}
