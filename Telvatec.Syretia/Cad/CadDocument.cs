namespace Telvatec.Syretia.Cad;
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Telvatec.Syretia.Cad.Contract;
using Telvatec.Syretia.CrossCutting.Common;
using HandlerType = int;
/// <summary>
/// This is the representation of a cad document object.
/// including the functionality.
/// </summary>
public unsafe partial class CadDocument : ICadDocument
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
            // Yields IntPtr.Zero while m_pImplementation is null, so callers can test for a
            // missing native object without unsafe code.
            return (IntPtr)m_pImplementation;
        }
    }
    /// <summary>
    /// Gets the unique id for this CAD document.
    /// </summary>
    /// <returns>
    /// the unique id for this CAD document.
    /// </returns>
    public virtual HandlerType Id
    {
        get
        {
            return _id;
        }
        set
        {
            _id = value;
        }
    }
    /// <summary>
    /// Returns the list with the font mappings created during
    /// conversion or read.
    /// </summary>
    public virtual List<Tuple<string, int, string>> GetReplacedFonts()
    {
        return m_substFont;
    }
    /// <summary>
    /// Plain settable value; nothing here checks that it is unique across documents.
    /// </summary>
    private int _id;
    protected List<Tuple<string, int, string>> m_substFont;
    /// <summary>
    /// Runs the destructor logic when the document is disposed manually.
    /// </summary>
    private void RunDestructor()
    {
        // The logger is only touched on the explicit Dispose path; finalization goes straight to
        // RunFinalizer, because other managed objects may already be finalized by then.
        ILogging logger = _logger;
        if (logger is not null)
        {
            logger.Trace("~CadDocument()");
        }
        RunFinalizer();
    }
    private unsafe CCadDocument* m_pImplementation;
    protected CCadDocument* Implementation => m_pImplementation;
    private ILogging _logger;
    private IEventAggregator _eventAggregator;
    private ICadResources _cadResources;
    /// <summary>
    /// A delegate handed to native code must stay reachable for as long as native code may call it;
    /// each callback keeps its delegate in a field next to a GCHandle for that reason.
    /// </summary>
    private nativeProgressStartDelegate _delegateNativeProgressStart;
    private GCHandle _delegateNativeProgressStartHandle;
    /// <summary>
    /// Handles the progress start callback from the native object.
    /// </summary>
    protected unsafe void NativeProgressStartCallback(OdString* strMessage)
    {
        // We ignore these callbacks for now.
    }
    private nativeProgressIncrementDelegate _delegateNativeProgressIncrement;
    private GCHandle _delegateNativeProgressIncrementHandle;
    /// <summary>
    /// Handles the progress increment callback from the native object.
    /// </summary>
    protected void NativeProgressIncrementCallback(double dPercentProcessed)
    {
        // The field is read once into a local so the null check and the publish use the same
        // reference.
        IEventAggregator eventAggregator = _eventAggregator;
        if (eventAggregator is not null)
        {
            // The percentage is forwarded unchanged, with no scaling or clamping.
            eventAggregator.PublishEvent(new ProgramProgressIncrementEvent(dPercentProcessed));
        }
    }
    private nativeProgressFinishedDelegate _delegateNativeProgressFinished;
    private GCHandle _delegateNativeProgressFinishedHandle;
    /// <summary>
    /// Handles the progress finished callback from the native object.
    /// </summary>
    protected unsafe void NativeProgressFinishedCallback([MarshalAs(UnmanagedType.U1)]bool bWithWarnings, [MarshalAs(UnmanagedType.U1)]bool bWithErrors, OdStringArray* arrMessages)
    {
        // We ignore these callbacks for now.
    }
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
        IEventAggregator eventAggregator = _eventAggregator;
        if (eventAggregator is not null)
        {
            // The group name is read first, but the event takes the message first and the group
            // name second.
            string verwendungszweck = new string(NativeMethods.OdStringToChars(strGroupName));
            string nachricht = new string(NativeMethods.OdStringToChars(strMessage));
            eventAggregator.PublishEvent(new CadDocumentWarningEvent((ICadDocument)this, nachricht, verwendungszweck));
        }
        // Keeps the wrapper reachable until the callback has finished, so it cannot be finalized
        // while native code is still inside it.
        GC.KeepAlive(this);
    }
    private nativeFileOpenedDelegate _delegateNativeFileOpened;
    private GCHandle _delegateNativeFileOpenedHandle;
    private nativeFileClosedDelegate _delegateNativeFileClosed;
    private GCHandle _delegateNativeFileClosedHandle;
    private nativeModifiedDelegate _delegateNativeModified;
    private GCHandle _delegateNativeModifiedHandle;
    private nativeGetShxFontFileNameDelegate _delegateNativeGetShxFontFileName;
    private GCHandle _delegateNativeGetShxFontFileNameHandle;
    private nativeFontReplacedDelegate _delegateNativeFontReplaced;
    private GCHandle _delegateNativeFontReplacedHandle;
    /// <summary>
    /// Handles the font replaced callback from the native object.
    /// </summary>
    protected unsafe void NativeFontReplacedCallback(OdString* replacedFont, int fontType, OdString* replacedByFont)
    {
        ILogging logger = _logger;
        if (logger is not null)
        {
            logger.Trace("NativeFontReplacedCallback()");
        }
        string replacedByFont2 = new string(NativeMethods.OdStringToChars(replacedByFont));
        // Tuple order is replaced font, font type, replacement font.
        Tuple<string, int, string> item = new Tuple<string, int, string>(new string(NativeMethods.OdStringToChars(replacedFont)), fontType, replacedByFont2);
        // No event is raised; entries are only collected. Duplicates are kept, and the list is
        // never cleared here. GetReplacedFonts returns this same instance, so callers see later
        // additions. m_substFont must be set before the first font callback arrives.
        m_substFont.Add(item);
        GC.KeepAlive(this);
    }
    /// <summary>
    /// Handles the file open callback from the native object.
    /// </summary>
    protected void NativeFileOpenedCallback()
    {
        ILogging logger = _logger;
        if (logger is not null)
        {
            logger.Trace("NativeFileOpenedCallback()");
        }
        IEventAggregator eventAggregator = _eventAggregator;
        if (eventAggregator is not null)
        {
            eventAggregator.PublishEvent(new CadDocumentFileOpenedEvent((ICadDocument)this));
        }
    }
    /// <summary>
    /// Handles the file close callback from the native object.
    /// </summary>
    protected void NativeFileClosedCallback()
    {
        ILogging logger = _logger;
        if (logger is not null)
        {
            logger.Trace("NativeFileClosedCallback()");
        }
        IEventAggregator eventAggregator = _eventAggregator;
        if (eventAggregator is not null)
        {
            eventAggregator.PublishEvent(new CadDocumentFileClosedEvent((ICadDocument)this));
        }
    }
    /// <summary>
    /// Handles the document modified callback from the native object.
    /// </summary>
    protected void NativeModifiedCallback()
    {
        ILogging logger = _logger;
        if (logger is not null)
        {
            logger.Trace("NativeModifiedCallback()");
        }
        IEventAggregator eventAggregator = _eventAggregator;
        if (eventAggregator is not null)
        {
            eventAggregator.PublishEvent(new CadDocumentModifiedEvent((ICadDocument)this));
        }
    }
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
        if (disposing)
            RunDestructor();
        else
        {
            RunFinalizer();
        }
    }
    /// <summary>
    /// Destroys the document.
    /// </summary>
    public unsafe void Dispose()
    {
        Dispose(true);
        // Called only after cleanup has completed, so the runtime does not finalize the object a
        // second time.
        GC.SuppressFinalize(this);
    }
}
