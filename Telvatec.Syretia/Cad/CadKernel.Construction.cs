/*
 * Wraps the native cad kernel. The constructor creates it and registers two managed callbacks: one
 * for warnings and one that asks for localized texts. The delegates live in fields behind
 * GCHandles for as long as the native kernel exists, so native code can call them until it is
 * deleted. RunFinalizer deletes the kernel first and only then frees the callbacks' handles.
 */
namespace Telvatec.Syretia.Cad;
using System;
using System.Runtime.InteropServices;
using Telvatec.Syretia.Cad.Contract;
using Telvatec.Syretia.CrossCutting.Common;
/// <summary>
/// Creation and release of the native kernel and its callbacks.
/// </summary>
public unsafe partial class CadKernel
{
    /// <summary>
    /// Both callbacks receive native OdString pointers: the warning callback gets a message and a
    /// group name, and the localization callback gets a key to read and a result to fill.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void nativeWarningDelegate(OdString* strMessage, OdString* strGroupName);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void nativeGetLocalizedStringDelegate(OdString* strKey, OdString* strResult);
    /// <summary>
    /// Creates the native kernel and registers the callbacks.
    /// </summary>
    public CadKernel(ILogging logger, ILocalization localizer, IEventAggregator eventAggregator)
    {
        _logger = logger;
        _localizer = localizer;
        _eventAggregator = eventAggregator;
        ILogging logger2 = _logger;
        if (logger2 is not null)
        {
            logger2.Trace("CadKernel()");
        }
        m_pImplementation = NativeMethods.CreateKernel();
        _delegateNativeWarning = NativeWarningCallback;
        // The GCHandle keeps the delegate from being collected while the native kernel holds its
        // function pointer.
        _delegateNativeWarningHandle = GCHandle.Alloc(_delegateNativeWarning);
        _delegateNativeGetLocalizedString = NativeGetLocalizedStringCallback;
        _delegateNativeGetLocalizedStringHandle = GCHandle.Alloc(_delegateNativeGetLocalizedString);
        NativeMethods.SetKernelCallbacks(m_pImplementation,
            Marshal.GetFunctionPointerForDelegate(_delegateNativeWarning),
            Marshal.GetFunctionPointerForDelegate(_delegateNativeGetLocalizedString));
    }
    ~CadKernel()
    {
        Dispose(false);
    }
    /// <summary>
    /// Handles the request of the native object for a text in the language of the program.
    /// </summary>
    protected unsafe void NativeGetLocalizedStringCallback(OdString* strKey, OdString* strResult)
    {
        ILogging logger = _logger;
        if (logger is not null)
        {
            logger.Trace("NativeGetLocalizedStringCallback()");
        }
        // The key is copied out of the native string into a managed one before the lookup. The
        // answer is written into the OdString the native side passed in, not returned.
        string key = new string(NativeMethods.OdStringToChars(strKey));
        NativeMethods.AssignOdString(strResult, _localizer.GetLocalizedString(key));
        // Keeps the kernel reachable until the callback has finished.
        GC.KeepAlive(this);
    }
    /// <summary>
    /// Releases the native kernel, then the delegates it called.
    /// </summary>
    private void RunFinalizer()
    {
        CCadKernel* implementation = m_pImplementation;
        if (implementation != null)
        {
            // The field is cleared before deletion, so a second run makes no native call.
            m_pImplementation = null;
            NativeMethods.DeleteKernel(implementation);
        }
        // The handles are freed after the kernel is deleted, so no callback can reach a released
        // delegate.
        if (_delegateNativeWarningHandle.IsAllocated)
        {
            _delegateNativeWarningHandle.Free();
        }
        if (_delegateNativeGetLocalizedStringHandle.IsAllocated)
        {
            _delegateNativeGetLocalizedStringHandle.Free();
        }
    }
}
