/*
 * Wraps a native command context that runs command lines on one document through a renderer, and
 * carries the native side's callbacks back into managed code. The constructor creates the
 * document, its renderer and the native context, then pins ten delegates and hands their function
 * pointers to svSetCallbacks; they must stay alive until ReleaseNativeResources deletes the
 * context and frees them. A native request for text or a point lands in
 * NativeRequestStringCallback or NativeRequestPointCallback. These block on an AutoResetEvent
 * until InputString or SetPoint supplies the answer from another thread, or the wait is cancelled.
 * Renderer events switch which view the native context acts on.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Threading;
using Telvatec.Syretia.Cad.Contract;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataClasses;

namespace Telvatec.Syretia.Cad
{
    /// <summary>
    /// Creation and release of the native command context, its callbacks and the commands it runs.
    /// </summary>
    public unsafe partial class CadCommandContext
    {
        /// <summary>
        /// Each delegate type mirrors a function pointer passed to svSetCallbacks. Cdecl must match
        /// the native calling convention, and U1 marshals bool as one byte instead of the default
        /// four-byte Win32 BOOL.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private delegate bool nativeRequestStringDelegate(OdString* strPrompt, OdString* strResult);

        /// <summary>
        /// The native caller passes x and y as out pointers; the callback writes them only when it
        /// returns true.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private delegate bool nativeRequestPointDelegate(OdString* strPrompt, int* x, int* y);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void nativeCommandCancelledDelegate(OdString* strName, OdString* strCompleteCommand);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void nativeCommandFailedDelegate(OdString* strName, OdString* strCompleteCommand, OdString* strMessage);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void nativeCommandFinishedDelegate(OdString* strName, OdString* strCompleteCommand);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void nativeCommandOutputDelegate(OdString* strOutput, [MarshalAs(UnmanagedType.U1)] bool isError);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void nativeCommandStartedDelegate(OdString* strName, OdString* strCompleteCommand);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void nativeViewChangedDelegate([MarshalAs(UnmanagedType.U1)] bool bSyncedView);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void nativeViewInvalidateRequiredDelegate([MarshalAs(UnmanagedType.U1)] bool bSyncedView);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void nativeViewUpdateRequiredDelegate([MarshalAs(UnmanagedType.U1)] bool bSyncedView);

        /// <summary>
        /// The last answer given to a command waiting for text or a point.
        /// </summary>
        private string _inputString;
        /// <summary>
        /// Screen coordinates stored by SetPoint and copied into the native out pointers by
        /// NativeRequestPointCallback.
        /// </summary>
        private int _inputPointX;
        private int _inputPointY;

        /// <summary>
        /// Creates the document of a document version, its renderer and the native context that
        /// runs commands on them.
        /// </summary>
        /// <param name="documentVersionGuid">The document version the context works for.</param>
        public CadCommandContext(Guid documentVersionGuid,
            ILogging logger,
            IEventAggregator eventAggregator,
            ICadDocumentFactory cadDocumentFactory,
            ICadDocumentRendererFactory cadDocumentRendererFactory)
        {
            _documentVersionGuid = documentVersionGuid;
            _logger = logger;
            _eventAggregator = eventAggregator;

            // The logger is optional; every trace in this class is skipped when it is null.
            var logger2 = _logger;
            if (logger2 != null)
            {
                logger2.Trace("CadCommandContext({0})", _documentVersionGuid);
            }

            // The document must exist before the renderer, which is created for it, and both must
            // exist before the native context, which takes their native pointers.
            _cadDocument = cadDocumentFactory.CreateCadDocument();
            _cadDocumentRenderer = cadDocumentRendererFactory.CreateCadDocumentRenderer(_cadDocument);
            // Created unsignalled, so the first wait for an answer blocks until InputString or
            // SetPoint sets it.
            _eventResponseAvailable = new AutoResetEvent(false);
            SetCommandMode(CommandModeFlags.None);

            m_pImplementation = Module1.svCreateCommandContext((CCadDocument*)_cadDocument.NativePtr, (CCadDocumentRenderer*)_cadDocumentRenderer.NativePtr);
            // One response object is shared by every ExecuteCommand call, and each command
            // overwrites its contents.
            m_pCommandResponse = Module1.svCreateCommandResponse();

            // Each delegate is kept in a field and pinned with GCHandle.Alloc, so the garbage
            // collector cannot collect it while native code holds its function pointer; the
            // handles are freed only in ReleaseNativeResources.
            _delegateNativeRequestString = NativeRequestStringCallback;
            _delegateNativeRequestStringHandle = GCHandle.Alloc(_delegateNativeRequestString);
            _delegateNativeRequestPoint = NativeRequestPointCallback;
            _delegateNativeRequestPointHandle = GCHandle.Alloc(_delegateNativeRequestPoint);
            _delegateNativeCommandCancelled = NativeCommandCancelledCallback;
            _delegateNativeCommandCancelledHandle = GCHandle.Alloc(_delegateNativeCommandCancelled);
            _delegateNativeCommandFailed = NativeCommandFailedCallback;
            _delegateNativeCommandFailedHandle = GCHandle.Alloc(_delegateNativeCommandFailed);
            _delegateNativeCommandFinished = NativeCommandFinishedCallback;
            _delegateNativeCommandFinishedHandle = GCHandle.Alloc(_delegateNativeCommandFinished);
            _delegateNativeCommandOutput = NativeCommandOutputCallback;
            _delegateNativeCommandOutputHandle = GCHandle.Alloc(_delegateNativeCommandOutput);
            _delegateNativeCommandStarted = NativeCommandStartedCallback;
            _delegateNativeCommandStartedHandle = GCHandle.Alloc(_delegateNativeCommandStarted);
            _delegateNativeViewChanged = NativeViewChangedCallback;
            _delegateNativeViewChangedHandle = GCHandle.Alloc(_delegateNativeViewChanged);
            _delegateNativeViewInvalidateRequired = NativeViewInvalidateRequiredCallback;
            _delegateNativeViewInvalidateRequiredHandle = GCHandle.Alloc(_delegateNativeViewInvalidateRequired);
            _delegateNativeViewUpdateRequired = NativeViewUpdateRequiredCallback;
            _delegateNativeViewUpdateRequiredHandle = GCHandle.Alloc(_delegateNativeViewUpdateRequired);

            // Registration comes only after every delegate is stored and pinned, so no function
            // pointer is handed out for a delegate that is not yet held.
            Module1.svSetCallbacks(m_pImplementation,
                Marshal.GetFunctionPointerForDelegate(_delegateNativeRequestString),
                Marshal.GetFunctionPointerForDelegate(_delegateNativeRequestPoint),
                Marshal.GetFunctionPointerForDelegate(_delegateNativeCommandCancelled),
                Marshal.GetFunctionPointerForDelegate(_delegateNativeCommandFailed),
                Marshal.GetFunctionPointerForDelegate(_delegateNativeCommandFinished),
                Marshal.GetFunctionPointerForDelegate(_delegateNativeCommandOutput),
                Marshal.GetFunctionPointerForDelegate(_delegateNativeCommandStarted),
                Marshal.GetFunctionPointerForDelegate(_delegateNativeViewChanged),
                Marshal.GetFunctionPointerForDelegate(_delegateNativeViewInvalidateRequired),
                Marshal.GetFunctionPointerForDelegate(_delegateNativeViewUpdateRequired));

            // The renderer a view initializes for this document becomes the view the commands act on.
            _eventAggregator.SubscribeEvent(this);
        }

        /// <summary>
        /// Runs one command line. A failure of the native side comes back as an Error result.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public virtual CommandResult ExecuteCommand(string command)
        {
            // The pointer is read once into a local, so the null check and the native call use the
            // same value; after release this throws instead of returning an Error result.
            var pImpl = m_pImplementation;
            if (pImpl == null)
                throw new ImplementationIsNullException();

            var result = new CommandResult();
            try
            {
                // The native call fills m_pCommandResponse, and the three values are read back
                // from it; the int from giResult is cast straight to CommandResultEnum, so the
                // native codes must equal that enum's values.
                Module1.svExecuteCommand(pImpl, command, m_pCommandResponse);
                result.Result = (CommandResultEnum)Module1.giResult(m_pCommandResponse);
                // new string(char*) copies the native text up to its terminating null, so the
                // result no longer depends on the response object that the next command
                // overwrites.
                result.ErrorMessage = new string(Module1.gsString(Module1.gsMessage(m_pCommandResponse)));
                result.JsonResult = new string(Module1.gsString(Module1.gsJsonResult(m_pCommandResponse)));
            }
            catch (Exception exception)
            {
                // With HandleProcessCorruptedStateExceptions, corrupted-state exceptions such as
                // access violations also reach this catch on runtimes that honor the attribute.
                // Any failure becomes an Error result carrying the exception, and JsonResult stays
                // null because it is assigned last.
                result.Result = CommandResultEnum.Error;
                result.ErrorMessage = exception.Message;
                result.Exception = exception;
            }

            // Keeps this object reachable until the native call and the reads of the response have
            // returned.
            GC.KeepAlive(this);
            return result;
        }

        /// <summary>
        /// Answers the running command that waits for text.
        /// </summary>
        public virtual void InputString(string input)
        {
            var logger = _logger;
            if (logger != null)
            {
                logger.Trace("InputString()");
            }

            // The answer is stored before the event is set, so the woken callback reads it. If no
            // request is waiting, the AutoResetEvent stays set, and the next request for text or a
            // point returns at once with whatever value is stored then.
            _inputString = input;
            _eventResponseAvailable.Set();
        }

        /// <summary>
        /// Answers the running command that waits for a point, in screen coordinates of the view.
        /// </summary>
        public virtual void SetPoint(int x, int y)
        {
            var logger = _logger;
            if (logger != null)
            {
                logger.Trace("SetPoint()");
            }

            // Both coordinates are stored before the event is set, so the woken point callback
            // copies a complete pair.
            _inputPointX = x;
            _inputPointY = y;
            _eventResponseAvailable.Set();
        }

        public virtual Point3D ScreenToWorldCoordinates(int x, int y)
        {
            // After release this throws ImplementationIsNullException; otherwise the native side
            // writes the world point into the three stack locals through their addresses.
            var pImpl = m_pImplementation;
            if (pImpl == null)
                throw new ImplementationIsNullException();

            double worldX, worldY, worldZ;
            Module1.svScreenToWorld(pImpl, x, y, &worldX, &worldY, &worldZ);

            GC.KeepAlive(this);
            return new Point3D(worldX, worldY, worldZ);
        }

        public virtual System.Windows.Point WorldToScreenCoordinates(Point3D worldPoint)
        {
            var pImpl = m_pImplementation;
            if (pImpl == null)
                throw new ImplementationIsNullException();

            double x, y;
            // The world point goes in as three doubles, and the native side writes the screen
            // position into x and y, which are returned as a WPF point.
            Module1.svWorldToScreen(pImpl, worldPoint.X, worldPoint.Y, worldPoint.Z, &x, &y);

            GC.KeepAlive(this);
            return new System.Windows.Point(x, y);
        }

        /// <summary>
        /// The renderer a view initialized for this document becomes the view the commands act on.
        /// </summary>
        public void OnEventHandler(CadRendererInitializedEvent e)
        {
            // Ignored after release, and for events whose document is not this context's own
            // _cadDocument.
            var pImpl = m_pImplementation;
            if (pImpl != null && e.CadDocument == _cadDocument)
            {
                Module1.svSetActiveView(pImpl, (CCadDocumentRenderer*)e.CadDocumentRenderer.NativePtr);
            }
        }

        /// <summary>
        /// When the view stops, the commands act on the context's own renderer again.
        /// </summary>
        public void OnEventHandler(CadRendererUninitializedEvent e)
        {
            var pImpl = m_pImplementation;
            // Any stopping renderer of this document switches the native context back to its own
            // renderer; the event's renderer is not checked.
            if (pImpl != null && e.CadDocument == _cadDocument)
            {
                Module1.svSetActiveView(pImpl, (CCadDocumentRenderer*)_cadDocumentRenderer.NativePtr);
            }
        }

        /// <summary>
        /// Handles the request of a running command for text: waits for InputString or CancelCommand.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        protected bool NativeRequestStringCallback(OdString* strPrompt, OdString* strResult)
        {
            var logger = _logger;
            if (logger != null)
            {
                logger.Trace("NativeRequestStringCallback()");
            }

            // The mode is Input for the whole wait and goes back to None whether or not an answer
            // came.
            SetCommandMode(CommandModeFlags.Input);
            // Blocks the thread the native side called from until InputString sets the event or
            // the wait is cancelled, so the answer must come from another thread.
            var answered = WaitForResponse();
            SetCommandMode(CommandModeFlags.None);
            if (answered)
            {
                // On a cancel, strResult is left untouched and false is returned to the native
                // caller.
                Module1.ssString(strResult, _inputString);
            }

            GC.KeepAlive(this);
            return answered;
        }

        /// <summary>
        /// Handles the request of a running command for a point: waits for SetPoint or CancelCommand.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        protected bool NativeRequestPointCallback(OdString* strPrompt, int* x, int* y)
        {
            var logger = _logger;
            if (logger != null)
            {
                logger.Trace("NativeRequestPointCallback()");
            }

            SetCommandMode(CommandModeFlags.Point);
            var answered = WaitForResponse();
            SetCommandMode(CommandModeFlags.None);
            // On a cancel, the native x and y are not written.
            if (answered)
            {
                *x = _inputPointX;
                *y = _inputPointY;
            }

            GC.KeepAlive(this);
            return answered;
        }

        /// <summary>
        /// Waits until an answer is given (true) or the command is cancelled (false).
        /// </summary>
        private bool WaitForResponse()
        {
            // A fresh token source is made for each wait and published in
            // _cancellationTokenSource, so cancelling it ends only this wait.
            var cts = new CancellationTokenSource();
            _cancellationTokenSource = cts;
            // WaitAny returns the lowest index among signalled handles, so if an answer and a
            // cancel are both signalled, the answer wins. Example: InputString sets the event,
            // WaitAny returns 0 and answered is true; a cancel alone returns 1 and answered is
            // false.
            var answered = WaitHandle.WaitAny(new[] { _eventResponseAvailable, cts.Token.WaitHandle }) == 0;
            // The field is cleared before the source is disposed, so after this returns it never
            // points to a disposed source.
            _cancellationTokenSource = null;
            cts.Dispose();
            return answered;
        }

        /// <summary>
        /// Releases the native context and its response, then the delegates it called.
        /// </summary>
        private void ReleaseNativeResources()
        {
            // Each pointer field is nulled before its native object is deleted. A second call then
            // skips it, and the public methods throw ImplementationIsNullException instead of
            // using a freed pointer.
            var pImpl = m_pImplementation;
            if (pImpl != null)
            {
                m_pImplementation = null;
                Module1.svDeleteCommandContext(pImpl);
            }

            var pResponse = m_pCommandResponse;
            if (pResponse != null)
            {
                m_pCommandResponse = null;
                Module1.svDeleteCommandResponse(pResponse);
            }

            // Handles are freed only after the native context is deleted, so the native side can
            // no longer call a delegate whose function pointer would become invalid.
            FreeHandle(ref _delegateNativeRequestStringHandle);
            FreeHandle(ref _delegateNativeRequestPointHandle);
            FreeHandle(ref _delegateNativeCommandCancelledHandle);
            FreeHandle(ref _delegateNativeCommandFailedHandle);
            FreeHandle(ref _delegateNativeCommandFinishedHandle);
            FreeHandle(ref _delegateNativeCommandOutputHandle);
            FreeHandle(ref _delegateNativeCommandStartedHandle);
            FreeHandle(ref _delegateNativeViewChangedHandle);
            FreeHandle(ref _delegateNativeViewInvalidateRequiredHandle);
            FreeHandle(ref _delegateNativeViewUpdateRequiredHandle);
        }

        /// <summary>
        /// Passed by ref because GCHandle is a struct. Free must act on the field itself so that
        /// its IsAllocated turns false, which makes a repeated release skip it.
        /// </summary>
        private static void FreeHandle(ref GCHandle handle)
        {
            if (handle.IsAllocated)
            {
                handle.Free();
            }
        }
    }
}
