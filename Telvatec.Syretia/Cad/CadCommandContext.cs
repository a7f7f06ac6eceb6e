/*
 * Bridges a native command context, held as a raw pointer, to managed CAD code in two directions.
 * Inbound, the protected callback methods turn native string arguments into managed strings and
 * publish command or view events through the event aggregator, tagged with the current document.
 * Outbound, calls such as TrackCoordinates pass the pointer to Module1 functions. Explicit Dispose
 * releases the renderer, then the document, then native resources, while the finalizer path only
 * releases native resources.
 */
using System;
using System.Collections.Generic;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security.Permissions;
using System.Threading;
using Telvatec.Syretia.Cad.Contract;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataClasses;

namespace Telvatec.Syretia.Cad
{
    public partial class CadCommandContext : ICadCommandContext,
        ISubscriber<CadRendererInitializedEvent>,
        ISubscriber<CadRendererUninitializedEvent>
    {
        //Allocated representation of csharp class.
        private unsafe CCadCommandContext* m_pImplementation = null;
        /// <summary>
        /// Pointer fields start as null, so NativePtr and the null check in TrackCoordinates both
        /// see a missing implementation until one is assigned.
        /// </summary>
        private unsafe CCommandResponse* m_pCommandResponse = null;

        private Guid _documentVersionGuid;
        private ILogging _logger = null;
        private ICadDocument _cadDocument = null;
        private ICadDocumentRenderer _cadDocumentRenderer = null;
        private IEventAggregator _eventAggregator = null;
        private CancellationTokenSource _cancellationTokenSource = null;

        private AutoResetEvent _eventResponseAvailable = null;

        /// <summary>
        /// Readable through CommandMode but written only through the private SetCommandMode, so
        /// outside callers cannot change it.
        /// </summary>
        private CommandModeFlags m_eCommandMode;

        //Delegate declarations
        private nativeRequestStringDelegate _delegateNativeRequestString;
        /// <summary>
        /// Each delegate field is paired with a GCHandle field. While such a handle is allocated,
        /// the delegate it refers to stays reachable and cannot be collected.
        /// </summary>
        private GCHandle _delegateNativeRequestStringHandle;

        private nativeRequestPointDelegate _delegateNativeRequestPoint;
        private GCHandle _delegateNativeRequestPointHandle;

        private nativeCommandCancelledDelegate _delegateNativeCommandCancelled;
        private GCHandle _delegateNativeCommandCancelledHandle;

        private nativeCommandFailedDelegate _delegateNativeCommandFailed;
        private GCHandle _delegateNativeCommandFailedHandle;

        private nativeCommandFinishedDelegate _delegateNativeCommandFinished;
        private GCHandle _delegateNativeCommandFinishedHandle;

        private nativeCommandOutputDelegate _delegateNativeCommandOutput;
        private GCHandle _delegateNativeCommandOutputHandle;

        private nativeCommandStartedDelegate _delegateNativeCommandStarted;
        private GCHandle _delegateNativeCommandStartedHandle;

        private nativeViewChangedDelegate _delegateNativeViewChanged;
        private GCHandle _delegateNativeViewChangedHandle;

        private nativeViewInvalidateRequiredDelegate _delegateNativeViewInvalidateRequired;
        private GCHandle _delegateNativeViewInvalidateRequiredHandle;

        private nativeViewUpdateRequiredDelegate _delegateNativeViewUpdateRequired;
        private GCHandle _delegateNativeViewUpdateRequiredHandle;

        ~CadCommandContext()
        {
            // The finalizer passes false, so it skips the managed objects in the fields, which may
            // already have been finalized, and only releases native resources.
            Dispose(false);
        }

        private void DisposeManagedResources()
        {
            // The logger is read once into a local, so the null check and the call use the same
            // reference. Every method here that logs follows the same pattern.
            var logger = _logger;
            if (logger != null)
            {
                logger.Trace("~CadCommandContext()");
            }

            // The renderer is disposed before the document, and both before the native resources
            // are released. IfNotNull makes each step a no-op when the field is null.
            var docRenderer = _cadDocumentRenderer;
            docRenderer.IfNotNull(x => x.Dispose());

            var doc = _cadDocument;
            doc.IfNotNull(x => x.Dispose());

            ReleaseNativeResources();
        }

        #region ICadCommandContext members
        public virtual unsafe IntPtr NativePtr
        {
            get
            {
                // A null implementation pointer converts to IntPtr.Zero, which callers can test
                // instead of catching an exception.
                return (IntPtr)this.m_pImplementation;
            }
        }

        public virtual ICadDocument CadDocument => _cadDocument;
        public virtual ICadDocumentRenderer CadDocumentRenderer => _cadDocumentRenderer;

        public virtual CommandModeFlags CommandMode => m_eCommandMode;

        private void SetCommandMode(CommandModeFlags e)
        {
            this.m_eCommandMode = e;
        }

        public virtual void CancelCommand()
        {
            var logger = _logger;
            if (logger != null)
            {
                logger.Trace("CancelCommand()");
            }

            // Cancels through the shared token source and does nothing if none has been set. It
            // only signals cancellation and does not wait for the command to stop.
            var cts = _cancellationTokenSource;
            cts.IfNotNull(x => x.Cancel());
        }

        public virtual unsafe void TrackCoordinates(Int32 x, Int32 y)
        {
            var pImpl = m_pImplementation;
            // Calling into Module1 with a null pointer is blocked here by throwing
            // ImplementationIsNullException first.
            if (pImpl == null)
                throw new ImplementationIsNullException();

            Module1.svTrackCoordinates(pImpl, x, y);

            // Keeps this instance reachable until the native call has returned, so the finalizer
            // cannot release native resources while the pointer is still in use. The command
            // callbacks end the same way.
            GC.KeepAlive(this);
        }

        public virtual List<Tuple<string, int, string>> GetReplacedFonts()
        {
            return _cadDocument.GetReplacedFonts();
        }
        #endregion

        /// <summary>
        /// Gives derived classes the raw pointer without exposing it as a public IntPtr the way
        /// NativePtr does.
        /// </summary>
        protected unsafe CCadCommandContext* Implementation => this.m_pImplementation;

        #region Native callback methods
        protected unsafe void NativeCommandCancelledCallback(OdString* strName, OdString* strCompleteCommand)
        {
            var logger = _logger;
            if (logger != null)
            {
                logger.Trace("NativeCommandCancelledCallback()");
            }

            // Publishes only when both the aggregator and the document exist, because every
            // command event carries the document. Otherwise the callback just logs and returns.
            if (_eventAggregator != null && _cadDocument != null)
            {
                // The native string arguments are converted through Module1.gsString into managed
                // strings before the event is built, so subscribers never receive native pointers.
                string completeCommand = new string(Module1.gsString(strCompleteCommand));
                string name = new string(Module1.gsString(strName));

                _eventAggregator.PublishEvent(new CadCommandCancelledEvent(_cadDocument, name, completeCommand));
            }

            GC.KeepAlive(this);
        }

        protected unsafe void NativeCommandFailedCallback(OdString* strName, OdString* strCompleteCommand, OdString* strMessage)
        {
            var logger = _logger;
            if (logger != null)
            {
                logger.Trace("NativeCommandFailedCallback()");
            }

            if (_eventAggregator != null && _cadDocument != null)
            {
                // Unlike the cancelled and finished callbacks, the failed callback also converts
                // the native message text and passes it on in the event.
                string message = new string(Module1.gsString(strMessage));
                string completeCommand = new string(Module1.gsString(strCompleteCommand));
                string name = new string(Module1.gsString(strName));

                _eventAggregator.PublishEvent(new CadCommandFailedEvent(_cadDocument, name, completeCommand, message));
            }

            GC.KeepAlive(this);
        }

        protected unsafe void NativeCommandFinishedCallback(OdString* strName, OdString* strCompleteCommand)
        {
            var logger = _logger;
            if (logger != null)
            {
                logger.Trace("NativeCommandFinishedCallback()");
            }

            if (_eventAggregator != null && _cadDocument != null)
            {
                string completeCommand = new string(Module1.gsString(strCompleteCommand));
                string name = new string(Module1.gsString(strName));

                _eventAggregator.PublishEvent(new CadCommandFinishedEvent(_cadDocument, name, completeCommand));
            }

            GC.KeepAlive(this);
        }

        /// <summary>
        /// The MarshalAs U1 attribute marshals isError as a one-byte boolean.
        /// </summary>
        protected unsafe void NativeCommandOutputCallback(OdString* strOutput, [MarshalAs(UnmanagedType.U1)] bool isError)
        {
            var logger = _logger;
            if (logger != null)
            {
                logger.Trace("NativeCommandOutputCallback()");
            }

            if (_eventAggregator != null && _cadDocument != null)
            {
                // An error starts a line of its own in the prompt; other output continues the
                // current line.
                string message = new string(Module1.gsString(strOutput));

                _eventAggregator.PublishEvent(new CadCommandOutputEvent(_cadDocument, message, isError));
            }

            GC.KeepAlive(this);
        }

        protected unsafe void NativeCommandStartedCallback(OdString* strName, OdString* strCompleteCommand)
        {
            var logger = _logger;
            if (logger != null)
            {
                logger.Trace("NativeCommandStartedCallback()");
            }

            if (_eventAggregator != null && _cadDocument != null)
            {
                string completeCommand = new string(Module1.gsString(strCompleteCommand));
                string name = new string(Module1.gsString(strName));

                // A started event is followed by exactly one finished, failed or cancelled event
                // only if the native side calls those callbacks in that way. Nothing here enforces
                // that order.
                _eventAggregator.PublishEvent(new CadCommandStartedEvent(_cadDocument, name, completeCommand));
            }

            GC.KeepAlive(this);
        }

        protected void NativeViewChangedCallback([MarshalAs(UnmanagedType.U1)] bool bSyncedView)
        {
            var logger = _logger;
            if (logger != null)
            {
                logger.Trace("NativeViewChangedCallback()");
            }

            if (_eventAggregator != null)
            {
                // The document is copied into a local once, so the null check in IfNotNull and the
                // published event use the same reference even if the field changes.
                var document = _cadDocument;
                // bSyncedView is passed through unchanged, so subscribers can tell these view
                // notifications apart in the same way across the changed, invalidate and update
                // callbacks.
                document.IfNotNull(x => _eventAggregator.PublishEvent(new CadDocumentViewChangedEvent(x, bSyncedView)));
            }
        }

        protected void NativeViewInvalidateRequiredCallback([MarshalAs(UnmanagedType.U1)] bool bSyncedView)
        {
            var logger = _logger;
            if (logger != null)
            {
                logger.Trace("NativeViewInvalidateRequiredCallback()");
            }

            if (_eventAggregator != null)
            {
                var document = _cadDocument;
                document.IfNotNull(x => _eventAggregator.PublishEvent(new CadDocumentViewInvalidateRequiredEvent(x, bSyncedView)));
            }
        }

        protected void NativeViewUpdateRequiredCallback([MarshalAs(UnmanagedType.U1)] bool bSyncedView)
        {
            var logger = _logger;
            if (logger != null)
            {
                logger.Trace("NativeViewUpdateRequiredCallback()");
            }

            if (_eventAggregator != null)
            {
                var document = _cadDocument;
                document.IfNotNull(x => _eventAggregator.PublishEvent(new CadDocumentViewUpdateRequiredEvent(x, bSyncedView)));
            }
        }
        #endregion Native callback methods

        [HandleProcessCorruptedStateExceptions()]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // The true path reaches ReleaseNativeResources through DisposeManagedResources, so
            // native resources are released on both paths. Managed objects are touched only when
            // disposing is true.
            if (disposing)
            {
                this.DisposeManagedResources();
            }
            else
            {
                this.ReleaseNativeResources();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);

            // Suppressing finalization after a full dispose stops the finalizer from running
            // Dispose(false), which would release native resources a second time.
            GC.SuppressFinalize(this);
            return;
        }
    }
}
