/*
 * Wraps one native document created on a CAD kernel and connects its progress, warning, file,
 * modification and font callbacks to managed handlers. The constructor creates the native
 * document, pins nine delegates with GCHandle.Alloc and passes their function pointers to
 * SetDocumentCallbacks. RunFinalizer deletes the native document first and frees those handles
 * afterwards, so no callback can reach a collected delegate. NativeDatabasePtr and the font
 * callback read m_pImplementation, _cadResources and _logger, which the constructor sets.
 */
namespace Telvatec.Syretia.Cad;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Telvatec.Syretia.Cad.Contract;
using Telvatec.Syretia.CrossCutting.Common;
/// <summary>
/// Creation and release of the native document and its callbacks.
/// </summary>
public unsafe partial class CadDocument
{
    /// <summary>
    /// Cdecl matches the native callers, and each bool parameter is marshaled as one byte (U1),
    /// like a C++ bool.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void nativeProgressStartDelegate(OdString* strMessage);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void nativeProgressIncrementDelegate(double dPercentProcessed);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void nativeProgressFinishedDelegate([MarshalAs(UnmanagedType.U1)] bool bWithWarnings, [MarshalAs(UnmanagedType.U1)] bool bWithErrors, OdStringArray* arrMessages);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void nativeWarningDelegate(OdString* strMessage, OdString* strGroupName);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void nativeFileOpenedDelegate();
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void nativeFileClosedDelegate();
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void nativeModifiedDelegate();
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void nativeGetShxFontFileNameDelegate(OdString* strFontName, OdString* strFileName);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void nativeFontReplacedDelegate(OdString* replacedFont, int fontType, OdString* replacedByFont);
    /// <summary>
    /// Creates the native document on the kernel and registers the callbacks.
    /// </summary>
    public CadDocument(ILogging logger, IEventAggregator eventAggregator, ICadResources cadResources, ICadKernel cadKernel)
    {
        _logger = logger;
        _eventAggregator = eventAggregator;
        _cadResources = cadResources;
        // The logger is optional; each trace here is skipped when it is null.
        ILogging logger2 = _logger;
        if (logger2 is not null)
        {
            logger2.Trace("CadDocument()");
        }
        // Set before the native document exists, so the first font callback finds the list.
        m_substFont = new List<Tuple<string, int, string>>();
        // The document is created from the kernel's native pointer; the delegates are attached to
        // it only afterwards, through SetDocumentCallbacks.
        m_pImplementation = NativeMethods.CreateDocument((CCadKernel*)cadKernel.NativePtr);
        // Each delegate is held in a field and pinned by a GCHandle, so its function pointer stays
        // valid while native code can call it; RunFinalizer frees the handles.
        _delegateNativeProgressStart = NativeProgressStartCallback;
        _delegateNativeProgressStartHandle = GCHandle.Alloc(_delegateNativeProgressStart);
        _delegateNativeProgressIncrement = NativeProgressIncrementCallback;
        _delegateNativeProgressIncrementHandle = GCHandle.Alloc(_delegateNativeProgressIncrement);
        _delegateNativeProgressFinished = NativeProgressFinishedCallback;
        _delegateNativeProgressFinishedHandle = GCHandle.Alloc(_delegateNativeProgressFinished);
        _delegateNativeWarning = NativeWarningCallback;
        _delegateNativeWarningHandle = GCHandle.Alloc(_delegateNativeWarning);
        _delegateNativeFileOpened = NativeFileOpenedCallback;
        _delegateNativeFileOpenedHandle = GCHandle.Alloc(_delegateNativeFileOpened);
        _delegateNativeFileClosed = NativeFileClosedCallback;
        _delegateNativeFileClosedHandle = GCHandle.Alloc(_delegateNativeFileClosed);
        _delegateNativeModified = NativeModifiedCallback;
        _delegateNativeModifiedHandle = GCHandle.Alloc(_delegateNativeModified);
        _delegateNativeGetShxFontFileName = NativeGetShxFontFileNameCallback;
        _delegateNativeGetShxFontFileNameHandle = GCHandle.Alloc(_delegateNativeGetShxFontFileName);
        _delegateNativeFontReplaced = NativeFontReplacedCallback;
        _delegateNativeFontReplacedHandle = GCHandle.Alloc(_delegateNativeFontReplaced);
        NativeMethods.SetDocumentCallbacks(m_pImplementation,
            Marshal.GetFunctionPointerForDelegate(_delegateNativeProgressStart),
            Marshal.GetFunctionPointerForDelegate(_delegateNativeProgressIncrement),
            Marshal.GetFunctionPointerForDelegate(_delegateNativeProgressFinished),
            Marshal.GetFunctionPointerForDelegate(_delegateNativeWarning),
            Marshal.GetFunctionPointerForDelegate(_delegateNativeFileOpened),
            Marshal.GetFunctionPointerForDelegate(_delegateNativeFileClosed),
            Marshal.GetFunctionPointerForDelegate(_delegateNativeModified),
            Marshal.GetFunctionPointerForDelegate(_delegateNativeGetShxFontFileName),
            Marshal.GetFunctionPointerForDelegate(_delegateNativeFontReplaced));
    }
    ~CadDocument()
    {
        Dispose(false);
    }
    /// <summary>
    /// Gets the pointer to the drawing database of the native document; IntPtr.Zero once the
    /// document is released.
    /// </summary>
    public virtual IntPtr NativeDatabasePtr
    {
        get
        {
            // The pointer is read once so the null check and the call use the same value;
            // KeepAlive holds this object until GetDatabase has returned.
            CCadDocument* implementation = m_pImplementation;
            IntPtr value = implementation == null ? IntPtr.Zero : NativeMethods.GetDatabase(implementation);
            GC.KeepAlive(this);
            return value;
        }
    }
    /// <summary>
    /// Handles the request of the native object for the file of an SHX font; an empty answer
    /// leaves the font to the kernel's replacement.
    /// </summary>
    protected unsafe void NativeGetShxFontFileNameCallback(OdString* strFontName, OdString* strFileName)
    {
        ILogging logger = _logger;
        if (logger is not null)
        {
            logger.Trace("NativeGetShxFontFileNameCallback()");
        }
        // The native font name is copied into a managed string before the lookup.
        string fontName = new string(NativeMethods.OdStringToChars(strFontName));
        // CadResources returns null for an empty name or when no matching file is in its Fonts
        // folder, and ?? turns that into an empty string. Example: "txt" is looked up as
        // Fonts\txt.shx, while "romans.shx" keeps its own extension.
        NativeMethods.AssignOdString(strFileName, _cadResources.GetShxFontFileName(fontName) ?? string.Empty);
        GC.KeepAlive(this);
    }
    /// <summary>
    /// Releases the native document, then the delegates it called.
    /// </summary>
    private void RunFinalizer()
    {
        // The field is nulled before deletion, so a repeated call, or NativeDatabasePtr
        // afterwards, sees null instead of a freed pointer.
        CCadDocument* implementation = m_pImplementation;
        if (implementation != null)
        {
            m_pImplementation = null;
            NativeMethods.DeleteDocument(implementation);
        }
        // Handles are freed only after the native document is gone, so it cannot call a delegate
        // that may then be collected.
        FreeHandle(ref _delegateNativeProgressStartHandle);
        FreeHandle(ref _delegateNativeProgressIncrementHandle);
        FreeHandle(ref _delegateNativeProgressFinishedHandle);
        FreeHandle(ref _delegateNativeWarningHandle);
        FreeHandle(ref _delegateNativeFileOpenedHandle);
        FreeHandle(ref _delegateNativeFileClosedHandle);
        FreeHandle(ref _delegateNativeModifiedHandle);
        FreeHandle(ref _delegateNativeGetShxFontFileNameHandle);
        FreeHandle(ref _delegateNativeFontReplacedHandle);
    }
    /// <summary>
    /// Takes the handle by ref so Free acts on the field itself and IsAllocated turns false, which
    /// makes repeated calls harmless.
    /// </summary>
    private static void FreeHandle(ref GCHandle handle)
    {
        if (handle.IsAllocated)
        {
            handle.Free();
        }
    }
}
