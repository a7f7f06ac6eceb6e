/*
 * Wraps one native renderer bound to one cad document. The constructor creates the renderer from
 * the document's native pointer, hands it three managed callbacks and subscribes to view events;
 * after that, properties and methods forward to the native renderer. A flag records whether the
 * view needs drawing: Initialize sets it, a successful Update clears it, and view events of the
 * same document call Invalidate. Every forwarding call goes through GetImplementation, so use
 * after release throws, and ends with GC.KeepAlive. Release runs through RunFinalizer, which
 * deletes the native renderer before it frees the callback handles.
 */
namespace Telvatec.Syretia.Cad;
using System;
using System.Runtime.InteropServices;
using Telvatec.Syretia.Cad.Contract;
using Telvatec.Syretia.CrossCutting.Common;
/// <summary>
/// Creation and release of the native renderer, its callbacks, settings and drawing.
/// </summary>
public unsafe partial class CadDocumentRenderer
{
    /// <summary>
    /// The three callback signatures take no arguments and use Cdecl, the convention the native
    /// side calls them with; each one only signals that something happened.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void nativeNewSceneAvailableDelegate();
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void nativeInitializedDelegate();
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void nativeUninitializedDelegate();
    /// <summary>
    /// Creates a renderer for the given document.
    /// </summary>
    /// <param name="logger">The logger to use.</param>
    /// <param name="eventAggregator">Carries the view events of the document to the renderer.</param>
    /// <param name="cadDocument">The document to show.</param>
    public CadDocumentRenderer(ILogging logger, IEventAggregator eventAggregator, ICadDocument cadDocument)
    {
        _logger = logger;
        _eventAggregator = eventAggregator;
        _cadDocument = cadDocument;
        ILogging logger2 = _logger;
        if (logger2 is not null)
        {
            logger2.Trace("CadDocumentRenderer()");
        }
        // The native renderer is created first because SetRendererCallbacks below needs its
        // pointer.
        m_pImplementation = NativeMethods.CreateRenderer((CCadDocument*)cadDocument.NativePtr);
        _delegateNativeNewSceneAvailable = NativeNewSceneAvailableCallback;
        // Each delegate is kept both in a field and behind a GCHandle so it cannot be collected
        // while native code still holds the function pointer taken from it; without this the
        // native side could call into collected code.
        _delegateNativeNewSceneAvailableHandle = GCHandle.Alloc(_delegateNativeNewSceneAvailable);
        _delegateNativeInitialized = NativeInitializedCallback;
        _delegateNativeInitializedHandle = GCHandle.Alloc(_delegateNativeInitialized);
        _delegateNativeUninitialized = NativeUninitializedCallback;
        _delegateNativeUninitializedHandle = GCHandle.Alloc(_delegateNativeUninitialized);
        NativeMethods.SetRendererCallbacks(m_pImplementation,
            Marshal.GetFunctionPointerForDelegate(_delegateNativeNewSceneAvailable),
            Marshal.GetFunctionPointerForDelegate(_delegateNativeInitialized),
            Marshal.GetFunctionPointerForDelegate(_delegateNativeUninitialized));
        // Subscribing comes last, so view events reach the OnEventHandler methods only once the
        // native renderer and its callbacks are in place.
        _eventAggregator.SubscribeEvent(this);
    }
    /// <summary>
    /// A renderer that is never disposed is released on this Dispose(false) path when the garbage
    /// collector reclaims it.
    /// </summary>
    ~CadDocumentRenderer()
    {
        Dispose(false);
    }
    /// <summary>
    /// Gets the native renderer, or throws when it was released.
    /// </summary>
    private CCadDocumentRenderer* GetImplementation()
    {
        CCadDocumentRenderer* implementation = m_pImplementation;
        // A null pointer means RunFinalizer has already run or creation returned none; throwing
        // here stops a native call on a freed or missing object.
        if (implementation == null)
            throw new ImplementationIsNullException();
        return implementation;
    }
    /// <summary>
    /// Gets or sets the window the renderer draws into.
    /// </summary>
    public virtual IntPtr WindowHandle
    {
        get
        {
            IntPtr value = NativeMethods.GetWindowHandle(GetImplementation());
            // KeepAlive holds this object reachable until the native call has returned; otherwise
            // the finalizer could delete the native renderer while the call still uses it. Every
            // member below follows the same pattern.
            GC.KeepAlive(this);
            return value;
        }
        set
        {
            NativeMethods.SetWindowHandle(GetImplementation(), value);
            GC.KeepAlive(this);
        }
    }
    /// <summary>
    /// Sets the render module the next initialization loads.
    /// </summary>
    public virtual string RenderModule
    {
        set
        {
            NativeMethods.SetRenderModule(GetImplementation(), value);
            GC.KeepAlive(this);
        }
    }
    public virtual bool MonochromeMode
    {
        set
        {
            NativeMethods.SetMonochromeMode(GetImplementation(), value);
            GC.KeepAlive(this);
        }
    }
    public virtual System.Drawing.Color BackgroundColor
    {
        set
        {
            // The colour goes to native code as one ARGB int; opaque red, for example, is
            // 0xFFFF0000, which as an int is -65536.
            NativeMethods.SetBackgroundColor(GetImplementation(), value.ToArgb());
            GC.KeepAlive(this);
        }
    }
    public virtual int MultisamplingLevel
    {
        set
        {
            NativeMethods.SetMultisamplingLevel(GetImplementation(), value);
            GC.KeepAlive(this);
        }
    }
    public virtual bool UseMipmappingForPaletteImages
    {
        set
        {
            NativeMethods.SetUseMipmappingForPaletteImages(GetImplementation(), value);
            GC.KeepAlive(this);
        }
    }
    public virtual int[] CompareColors
    {
        set
        {
            // The array is kept on the managed side as well as passed to the native renderer.
            m_compareColors = value;
            NativeMethods.SetCompareColors(GetImplementation(), value);
            GC.KeepAlive(this);
        }
    }
    [return: MarshalAs(UnmanagedType.U1)]
    public virtual bool IsInitialized()
    {
        CCadDocumentRenderer* implementation = m_pImplementation;
        // Unlike the other members, this one returns false after release instead of throwing, so
        // it can be asked at any time.
        bool value = implementation != null && NativeMethods.IsInitialized(implementation);
        GC.KeepAlive(this);
        return value;
    }
    /// <summary>
    /// Starts the render module with the given size; the native object reports it through the
    /// initialized callback.
    /// </summary>
    public virtual void Initialize(int width, int height)
    {
        ILogging logger = _logger;
        if (logger is not null)
        {
            logger.Trace("Initialize()");
        }
        NativeMethods.Initialize(GetImplementation(), width, height);
        // A fresh initialization needs a first draw, so the view is marked invalid.
        m_invalid = true;
        GC.KeepAlive(this);
    }
    public virtual void Uninitialize()
    {
        ILogging logger = _logger;
        if (logger is not null)
        {
            logger.Trace("Uninitialize()");
        }
        NativeMethods.Uninitialize(GetImplementation());
        GC.KeepAlive(this);
    }
    public virtual void UpdateSize(int width, int height)
    {
        NativeMethods.UpdateSize(GetImplementation(), width, height);
        GC.KeepAlive(this);
    }
    /// <summary>
    /// Draws the scene; once drawn, the view is valid until it is invalidated again.
    /// </summary>
    public virtual void Update()
    {
        // The flag is cleared only when the native Update reports success; when it returns false,
        // the view stays invalid.
        if (NativeMethods.Update(GetImplementation()))
        {
            m_invalid = false;
        }
        GC.KeepAlive(this);
    }
    public virtual IntPtr GetD3DSurface()
    {
        IntPtr value = NativeMethods.GetD3DSurface(GetImplementation());
        GC.KeepAlive(this);
        return value;
    }
    /// <summary>
    /// A changed view of the shown document must be drawn again.
    /// </summary>
    public void OnEventHandler(CadDocumentViewChangedEvent e)
    {
        // Events of other documents are ignored, and the check compares references. SyncedView is
        // not read, so all three kinds of view event lead to the same Invalidate.
        if (e.CadDocument == _cadDocument)
        {
            Invalidate();
        }
    }
    public void OnEventHandler(CadDocumentViewInvalidateRequiredEvent e)
    {
        if (e.CadDocument == _cadDocument)
        {
            Invalidate();
        }
    }
    public void OnEventHandler(CadDocumentViewUpdateRequiredEvent e)
    {
        if (e.CadDocument == _cadDocument)
        {
            Invalidate();
        }
    }
    /// <summary>
    /// Releases the native renderer, then the delegates it called.
    /// </summary>
    private void RunFinalizer()
    {
        CCadDocumentRenderer* implementation = m_pImplementation;
        if (implementation != null)
        {
            // The field is cleared before DeleteRenderer so that any later call through
            // GetImplementation throws instead of using the freed object, and a second run deletes
            // nothing.
            m_pImplementation = null;
            NativeMethods.DeleteRenderer(implementation);
        }
        // The handles are freed only after the native renderer is gone, so it cannot call a
        // delegate that may already be collected; the IsAllocated checks make a repeated run
        // harmless.
        if (_delegateNativeNewSceneAvailableHandle.IsAllocated)
        {
            _delegateNativeNewSceneAvailableHandle.Free();
        }
        if (_delegateNativeInitializedHandle.IsAllocated)
        {
            _delegateNativeInitializedHandle.Free();
        }
        if (_delegateNativeUninitializedHandle.IsAllocated)
        {
            _delegateNativeUninitializedHandle.Free();
        }
    }
}
