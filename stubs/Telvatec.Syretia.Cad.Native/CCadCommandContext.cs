// Stand-in for the native command context of the CAD system (CCadCommandContext): the document and view commands act on, and the callbacks the context wrapper registers.
using System;

namespace Telvatec.Syretia.Cad
{
    public unsafe struct CCadCommandContext
    {
        internal CCadDocument* m_pDocument;
        internal CCadDocumentRenderer* m_pActiveView;
        internal int m_nTrackX;
        internal int m_nTrackY;
        internal IntPtr m_pfnRequestString;
        internal IntPtr m_pfnRequestPoint;
        internal IntPtr m_pfnCommandCancelled;
        internal IntPtr m_pfnCommandFailed;
        internal IntPtr m_pfnCommandFinished;
        internal IntPtr m_pfnCommandOutput;
        internal IntPtr m_pfnCommandStarted;
        internal IntPtr m_pfnViewChanged;
        internal IntPtr m_pfnViewInvalidateRequired;
        internal IntPtr m_pfnViewUpdateRequired;
    }
}
