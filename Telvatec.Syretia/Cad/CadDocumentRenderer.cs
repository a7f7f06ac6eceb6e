namespace Telvatec.Syretia.Cad;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Telvatec.Syretia.Cad.Contract;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataClasses;
/// <summary>
/// This class allows the user to view CAD documents.
/// </summary>
public unsafe partial class CadDocumentRenderer : ICadDocumentRenderer, ISubscriber<CadDocumentViewChangedEvent>, ISubscriber<CadDocumentViewInvalidateRequiredEvent>, ISubscriber<CadDocumentViewUpdateRequiredEvent>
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
    /// <summary>
    /// Gets the cad document that is handled by this renderer.
    /// </summary>
    /// <returns>
    /// A <see cref="ICadDocument" /> object representing the document that is
    /// currently handled by this renderer.
    /// </returns>
    public virtual ICadDocument CadDocument
    {
        get
        {
            return _cadDocument;
        }
    }
    private unsafe CCadDocumentRenderer* m_pImplementation;
    protected CCadDocumentRenderer* Implementation => m_pImplementation;
    /// <summary>
    /// Runs the destructor logic when the renderer is disposed manually.
    /// </summary>
    private void RunDestructor()
    {
        ILogging logger = _logger;
        if (logger is not null)
        {
            logger.Trace("~CadDocumentRenderer()");
        }
        RunFinalizer();
    }
    private ILogging _logger;
    private ICadDocument _cadDocument;
    private IEventAggregator _eventAggregator;
    private Stopwatch _stopwatch;
    private nativeNewSceneAvailableDelegate _delegateNativeNewSceneAvailable;
    private GCHandle _delegateNativeNewSceneAvailableHandle;
    /// <summary>
    /// Handles the new scene available callback from the native object.
    /// </summary>
    protected void NativeNewSceneAvailableCallback()
    {
        ILogging logger = _logger;
        if (logger is not null)
        {
            logger.Trace("NativeNewSceneAvailableCallback()");
        }
        IEventAggregator eventAggregator = _eventAggregator;
        if (eventAggregator is not null)
        {
            // The event carries the document as well as the renderer, so subscribers need not
            // query the renderer for it.
            eventAggregator.PublishEvent(new CadRendererNewSceneAvailableEvent((ICadDocumentRenderer)this, _cadDocument));
        }
    }
    private nativeInitializedDelegate _delegateNativeInitialized;
    private GCHandle _delegateNativeInitializedHandle;
    /// <summary>
    /// Handles the initialized callback from the native object.
    /// </summary>
    protected void NativeInitializedCallback()
    {
        ILogging logger = _logger;
        if (logger is not null)
        {
            logger.Trace("NativeInitializedCallback()");
        }
        IEventAggregator eventAggregator = _eventAggregator;
        if (eventAggregator is not null)
        {
            eventAggregator.PublishEvent(new CadRendererInitializedEvent((ICadDocumentRenderer)this, _cadDocument));
        }
    }
    private nativeUninitializedDelegate _delegateNativeUninitialized;
    private GCHandle _delegateNativeUninitializedHandle;
    /// <summary>
    /// Handles the uninitialized callback from the native object.
    /// </summary>
    protected void NativeUninitializedCallback()
    {
        ILogging logger = _logger;
        if (logger is not null)
        {
            logger.Trace("NativeUninitializedCallBack()");
        }
        IEventAggregator eventAggregator = _eventAggregator;
        if (eventAggregator is not null)
        {
            eventAggregator.PublishEvent(new CadRendererUninitializedEvent((ICadDocumentRenderer)this, _cadDocument));
        }
    }
    /// <summary>
    /// Set by Invalidate and SetCompareSource; nothing in this file resets it to false.
    /// </summary>
    private bool m_invalid;
    [return: MarshalAs(UnmanagedType.U1)]
    public virtual bool IsInvalid()
    {
        return m_invalid;
    }
    public virtual void Invalidate()
    {
        m_invalid = true;
    }
    /// <summary>
    /// Gets the current size of the rendered image
    /// </summary>
    /// <returns>
    /// A System.Drawing.Size object with the current size of the rendered image
    /// </returns>
    public virtual System.Drawing.Size RenderSize
    {
        get
        {
            // Both dimensions are queried from native code on every access and never cached, so
            // successive reads can differ after a resize.
            int height = NativeMethods.GetRenderHeight(m_pImplementation);
            System.Drawing.Size result = new System.Drawing.Size(NativeMethods.GetRenderWidth(m_pImplementation), height);
            // Keeps the renderer reachable until both native queries have returned.
            GC.KeepAlive(this);
            return result;
        }
    }
    private int[] m_compareColors;
    private int _graphicsAdapter;
    /// <summary>
    /// Sets the renderer for the compare picture.
    /// </summary>
    /// <param name="referenceView">
    /// The renderer for the compare picture.
    /// </param>
    public virtual void SetCompareSource(ICadDocumentRenderer referenceView)
    {
        CCadDocumentRenderer* implementation = m_pImplementation;
        // Fails before any native call if the native renderer is gone.
        if (implementation == null)
            throw new ImplementationIsNullException();
        // A null reference passes a null native pointer. Any other value must be a
        // CadDocumentRenderer; other ICadDocumentRenderer implementations throw
        // InvalidCastException at this cast.
        CCadDocumentRenderer* referenceImplementation = ((null == referenceView) ? ((CCadDocumentRenderer*)null) : ((CadDocumentRenderer)referenceView).m_pImplementation);
        NativeMethods.SetCompareSource(implementation, referenceImplementation);
        // Changing the compare source marks the view dirty, so IsInvalid() reports true
        // afterwards.
        m_invalid = true;
        GC.KeepAlive(this);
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
            // The finalizer path skips the trace written by RunDestructor.
            RunFinalizer();
        }
    }
    /// <summary>
    /// Destroys the CAD document renderer.
    /// </summary>
    public unsafe void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
