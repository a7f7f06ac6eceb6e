namespace Telvatec.Syretia.Cad;
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Telvatec.Syretia.Cad.Contract;
using Telvatec.Syretia.CrossCutting.Common;
/// <summary>
/// This class gives access to the cad kernel object.
/// </summary>
public unsafe partial class CadKernel : ICadKernel
{
    /// <summary>
    /// Gets the pointer to the underlying native object.
    /// </summary>
    /// <returns>
    /// A pointer to the underlying native object.
    /// </returns>
    public virtual IntPtr NativePtr
    {
        get
        {
            // Yields IntPtr.Zero while m_pImplementation is null.
            return (IntPtr)m_pImplementation;
        }
    }
    private unsafe CCadKernel* m_pImplementation;
    protected CCadKernel* Implementation => m_pImplementation;
    /// <summary>
    /// Runs the destructor logic when the kernel is disposed manually.
    /// </summary>
    private void RunDestructor()
    {
        ILogging logger = _logger;
        if (logger is not null)
        {
            logger.Trace("~CadKernel()");
        }
        RunFinalizer();
    }
    private ILogging _logger;
    private ILocalization _localizer;
    private IEventAggregator _eventAggregator;
    private nativeWarningDelegate _delegateNativeWarning;
    private GCHandle _delegateNativeWarningHandle;
    /// <summary>
    /// Handles the error callback from the native object.
    /// </summary>
    protected unsafe void NativeWarningCallback(OdString* strMessage, OdString* strGroupName)
    {
        ILogging logger = _logger;
        if (logger is not null)
        {
            logger.Trace("NativeWarningCallback()");
        }
        // Both native strings are copied into managed strings before the event is published.
        string nachricht = new string(NativeMethods.OdStringToChars(strMessage));
        string verwendungszweck = new string(NativeMethods.OdStringToChars(strGroupName));
        // Unlike the document wrapper, there is no null check here: _eventAggregator must be set
        // before the native kernel can raise a warning.
        _eventAggregator.PublishEvent(new CadKernelWarningEvent(nachricht, verwendungszweck));
        // Keeps the kernel reachable until the callback returns, so it cannot be finalized during
        // the call.
        GC.KeepAlive(this);
    }
    private nativeGetLocalizedStringDelegate _delegateNativeGetLocalizedString;
    private GCHandle _delegateNativeGetLocalizedStringHandle;
    /// <summary>
    /// Determines the destructors behaviour.
    /// </summary>
    /// <param name="disposing">
    /// true when dispose is called manually from the dispose method.
    /// false when dispose is called by the destructor.
    /// </param>
    [HandleProcessCorruptedStateExceptions]
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
        // Only the explicit path writes a trace; the finalizer path avoids touching the logger.
        if (disposing)
            RunDestructor();
        else
        {
            RunFinalizer();
        }
    }
    /// <summary>
    /// Destroys the kernel.
    /// </summary>
    public unsafe void Dispose()
    {
        Dispose(true);
        // Skips finalization once the native part has been released explicitly.
        GC.SuppressFinalize(this);
    }
}
