// Stand-in for the native kernel object of the CAD system (CCadKernel). It holds the callbacks the kernel wrapper registers.
using System;

namespace Telvatec.Syretia.Cad
{
    public struct CCadKernel
    {
        internal IntPtr m_pfnWarning;
        internal IntPtr m_pfnGetLocalizedString;
        internal int m_nDocuments;
        internal byte m_bDeleted;
    }
}
