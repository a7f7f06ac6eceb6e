/*
 * Drives the CAD renderer for one document version inside WPF, either through a D3DImage back
 * buffer or through a window handle, depending on the render type read from settings. Initialize
 * creates the renderer and subscribes to the per-frame CompositionTarget.Rendering callback and to
 * settings changes. StartRendering queues renderer initialization once, after a positive Size is
 * known. On each frame, OnRendering pushes an update only when the renderer reports itself
 * invalid. If a module other than ModuleOD fails to initialize, the type falls back to ModuleOD
 * and initialization can run again. DisposeManaged removes the subscriptions made here and
 * uninitializes the renderer.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using Telvatec.Syretia.Cad.Contract;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.CrossCutting.Settings;
using Telvatec.Syretia.Logic;
using Telvatec.Syretia.Logic.CadCommands.Contract;
using Telvatec.Syretia.Logic.LicenseChecker.Contract;
using Telvatec.Syretia.Ui.Interactivity.Contract;
using Telvatec.Syretia.Ui.ViewModels.BaseClasses;
using Telvatec.Syretia.Ui.ViewModels.Events;
using Microsoft.Win32;
using JetBrains.Annotations;
using Ninject;
using DataClasses = Telvatec.Syretia.CrossCutting.DataClasses.Settings;

// ReSharper disable once CheckNamespace
namespace Telvatec.Syretia.Ui.ViewModels
{
    public class CadImageViewModel : ViewModel, ISubscriber<CadRendererInitializedEvent>
    {
        private readonly DocumentVersion _documentVersion;
        private ICadDocumentRenderer _renderer;
        private Size _size;
        /// <summary>
        /// Set once StartRendering has queued initialization, so later Size or WindowHandle changes
        /// do not queue it again; it is reset to false only after a failed non-OD attempt, so the
        /// ModuleOD fallback can start.
        /// </summary>
        private bool _initialized;
        /// <summary>
        /// RenderingTime of the last frame OnRendering handled; WPF can raise Rendering more than
        /// once with the same time, and comparing against this skips the repeats.
        /// </summary>
        private TimeSpan _lastRender;
        /// <summary>
        /// Starts true and is cleared only after renderer initialization succeeds.
        /// </summary>
        private bool _isLoading = true;

        public CadImageViewModel(DocumentVersion documentVersion)
        {
            _documentVersion = documentVersion ?? throw new ArgumentNullException(nameof(documentVersion));

            // Subscribed in the constructor rather than in Initialize; DisposeManaged removes it.
            SystemEvents.DisplaySettingsChanged += OnDisplaySettingsChanged;
        }

        public D3DImage D3DImage { get; set; }

        [Inject]
        public ICadCommandsScoper CadCommandsScoper { get; set; }

        [Inject]
        public ILogging Logger { get; set; }

        [Inject]
        public IDialogService DialogService { get; set; }

        [Inject]
        public ISettingsManager SettingsManager { get; set; }

        [Inject]
        public ILicenseChecker LicenseChecker { get; set; }

        [Inject]
        public ILocalization Localization { get; set; }

        [Inject]
        public ICadDocumentRendererFactory RenderFactory { get; set; }

        /// <summary>
        /// Resolved through the scoper on every access instead of being cached.
        /// </summary>
        public ICadCommands CadCommands => CadCommandsScoper.Get(_documentVersion);

        public ICadDocumentRenderer Renderer
        {
            get => _renderer;
            private set => SetProperty(ref _renderer, value);
        }

        /// <summary>
        /// Every render type except ModuleD3D is hosted through a window handle, so this turns true
        /// after a fallback to ModuleOD.
        /// </summary>
        public bool UseHwnd => RenderType != DataClasses.RenderTypeEnum.ModuleD3D;

        public IntPtr WindowHandle
        {
            get => Renderer.WindowHandle;
            // Requires Initialize to have created the Renderer; StartRendering only proceeds if a
            // positive Size has already been set.
            set
            {
                Renderer.WindowHandle = value;
                StartRendering();
            }
        }

        public DataClasses.RenderTypeEnum RenderType { get; private set; }

        public Size Size
        {
            get => _size;
            set
            {
                _size = value;

                // The value is still stored after disposal, but the renderer is null by then, so
                // the method stops before touching it.
                if (IsDisposed)
                {
                    return;
                }

                StartRendering();

                // Before the first successful initialization only StartRendering runs; later sizes
                // are truncated to int, e.g. 640.7 x 480.2 becomes 640 x 480, and a redraw is
                // requested.
                if (Renderer.IsInitialized())
                {
                    Renderer.UpdateSize((int)Size.Width, (int)Size.Height);
                    Renderer.Invalidate();
                }
            }
        }

        private void OnRendering(object sender, EventArgs e)
        {
            var args = (RenderingEventArgs)e;
            // A frame is handled only if the renderer is flagged invalid and this frame time was
            // not already handled.
            var invalid = Renderer.IsInvalid() && _lastRender != args.RenderingTime;
            if (!Renderer.IsInitialized() || !invalid)
            {
                return;
            }

            try
            {
                if (RenderType == DataClasses.RenderTypeEnum.ModuleD3D)
                {
                    var d3dPointer = Renderer.GetD3DSurface();
                    // With no surface yet, the renderer is reinitialized at its current render
                    // size and the frame is skipped; _lastRender is not updated, so the next frame
                    // tries again.
                    if (d3dPointer == IntPtr.Zero)
                    {
                        Logger.Debug("Scene is null");
                        Renderer.Initialize((int)Renderer.RenderSize.Width, (int)Renderer.RenderSize.Height);
                        return;
                    }

                    // Waits at most 100 ms for the lock; on timeout the frame is dropped with a
                    // warning.
                    if (D3DImage.TryLock(TimeSpan.FromMilliseconds(100).Duration()))
                    {
                        // The true argument enables software fallback, and the whole image is
                        // marked dirty after the renderer updates the surface.
                        D3DImage.SetBackBuffer(D3DResourceType.IDirect3DSurface9, d3dPointer, true);
                        Renderer.Update();
                        D3DImage.AddDirtyRect(new Int32Rect(0, 0, D3DImage.PixelWidth, D3DImage.PixelHeight));
                    }
                    else
                    {
                        Logger.Warn("D3D lock could not be acquired");
                    }

                    D3DImage.Unlock();
                }
                else
                {
                    Renderer.Update();
                }
            }
            catch (Exception exception)
            {
                Logger.Error(exception, "Exception on rendering");
            }

            _lastRender = args.RenderingTime;
        }

        [CanBeNull]
        public Guid? ZoomStampOnOpen { get; set; }

        public bool IsLoading
        {
            get => _isLoading;
            private set => SetProperty(ref _isLoading, value);
        }

        private void OnMonochromeModeChanged(object sender, bool newValue)
        {
            // The value is always passed to the renderer, but a regen is requested only when the
            // renderer is initialized.
            Renderer.MonochromeMode = newValue;
            if (Renderer.IsInitialized())
            {
                CadCommands.ViewerRegen();
            }
        }

        private void OnBackgroundColorChanged(object sender, Color newValue)
        {
            // Converts the WPF color to a System.Drawing color, keeping alpha.
            Renderer.BackgroundColor = System.Drawing.Color.FromArgb(newValue.A, newValue.R, newValue.G, newValue.B);
            if (Renderer.IsInitialized())
            {
                CadCommands.ViewerRegen();
            }
        }

        private void OnMultisamplingLevelChanged(object sender, int newValue)
        {
            // Without the pro option the level is forced to 0 whatever the setting holds.
            Renderer.MultisamplingLevel = LicenseChecker.HasProOption ? newValue : 0;
        }

        private void OnUseMipmappingForPaletteImageChanged(object sender, bool newValue)
        {
            Renderer.UseMipmappingForPaletteImages = newValue;
        }

        public override void Initialize()
        {
            base.Initialize();

            // The render type is read once here, so later setting changes do not affect this
            // instance; only the failure fallback changes it.
            Renderer = RenderFactory.CreateCadDocumentRenderer(CadCommands.Context.CadDocument);
            RenderType = SettingsManager.Settings.RenderType.Value;

            if (RenderType == DataClasses.RenderTypeEnum.ModuleD3D)
            {
                // Created only for ModuleD3D; for other types D3DImage stays null.
                D3DImage = new D3DImage();
                D3DImage.IsFrontBufferAvailableChanged += D3DImage_IsFrontBufferAvailableChanged;
            }

            // CompositionTarget.Rendering is a static event and holds a reference to this instance
            // until DisposeManaged removes the handler.
            CompositionTarget.Rendering += OnRendering;
            SettingsManager.Settings.CadViewBackgroundColor.OnValueChanged += OnBackgroundColorChanged;
            SettingsManager.Settings.MonochromeModeEnabled.OnValueChanged += OnMonochromeModeChanged;
            SettingsManager.Settings.MultisamplingLevel.OnValueChanged += OnMultisamplingLevelChanged;
            SettingsManager.Settings.UseMipmappingForPaletteImages.OnValueChanged += OnUseMipmappingForPaletteImageChanged;
        }

        private void D3DImage_IsFrontBufferAvailableChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Logger.Debug("Front buffer changed to " + (e.NewValue is true ? "available" : "unavailable"));
            // When the front buffer returns, for example after the device was lost, the renderer
            // is invalidated so the next frame redraws.
            if (e.NewValue is true)
            {
                Renderer.Invalidate();
            }
        }

        /// <summary>
        /// Starts rendering using D3D and activates module if the size is larger than zero.
        /// </summary>
        public void StartRendering()
        {
            // Runs at most once per successful start and only with both dimensions above zero, so
            // Size and WindowHandle can both call it freely.
            if (_initialized || Size.Width <= 0 || Size.Height <= 0)
            {
                return;
            }

            _initialized = true;

            Logger.DebugFunction(RenderType, Size);

            if (!LicenseChecker.HasProOption)
            {
                Renderer.MultisamplingLevel = 0;
            }

            Commander.BeginRun(() =>
            {
                try
                {
                    Renderer.RenderModule = DataClasses.Converter.ToModuleName(RenderType);
                    Renderer.Initialize((int)Size.Width, (int)Size.Height);

                    // Notifies the view once initialization is done, so it can bind to the
                    // D3DImage.
                    OnPropertyChanged(nameof(D3DImage));

                    IsLoading = false;
                }
                catch (Exception exception)
                {
                    // Any module other than ModuleOD falls back to it; after _initialized is
                    // cleared, the next Size or WindowHandle set starts ModuleOD.
                    if (RenderType != DataClasses.RenderTypeEnum.ModuleOD)
                    {
                        DialogService.ShowInfoDialog(new MessageBoxSettings
                        {
                            DialogTitle = Localization.GetLocalizedStringFromResource("UIResources", "RendererInitializationErrorTitle"),
                            Message = Localization.GetLocalizedStringFromResource("UIResources", "RendererInitializationErrorFallback", RenderType),
                            Icon = MessageBoxImage.Error
                        });
                        Logger.Error(exception);

                        RenderType = DataClasses.RenderTypeEnum.ModuleOD;

                        // reset initial state
                        _initialized = false;
                        // Lets the view switch to window-handle hosting for ModuleOD.
                        OnPropertyChanged(nameof(UseHwnd));
                    }
                    else
                    {
                        DialogService.ShowInfoDialog(new MessageBoxSettings
                        {
                            DialogTitle = Localization.GetLocalizedStringFromResource("UIResources", "RendererInitializationErrorTitle"),
                            Message = $"{RenderType} renderer failed to initialize:\n\n" + exception.Message,
                            Icon = MessageBoxImage.Error
                        });
                        // A ModuleOD failure is final: _initialized stays true, so no retry is
                        // queued and IsLoading remains true.
                        Logger.Fatal(exception);
                    }
                }
            });
        }

        protected override void DisposeManaged()
        {
            Logger.Debug("Dispose renderer for " + _documentVersion.Title);

            // Handlers are removed before Renderer is set to null, because each of them
            // dereferences it.
            SystemEvents.DisplaySettingsChanged -= OnDisplaySettingsChanged;
            SettingsManager.Settings.CadViewBackgroundColor.OnValueChanged -= OnBackgroundColorChanged;
            SettingsManager.Settings.MonochromeModeEnabled.OnValueChanged -= OnMonochromeModeChanged;
            SettingsManager.Settings.MultisamplingLevel.OnValueChanged -= OnMultisamplingLevelChanged;
            SettingsManager.Settings.UseMipmappingForPaletteImages.OnValueChanged -= OnUseMipmappingForPaletteImageChanged;

            CompositionTarget.Rendering -= OnRendering;

            if (D3DImage != null)
            {
                D3DImage.IsFrontBufferAvailableChanged -= D3DImage_IsFrontBufferAvailableChanged;
                D3DImage = null;
                OnPropertyChanged(nameof(D3DImage));
            }

            // After this, the IsDisposed check in the Size setter keeps later size changes away
            // from the null renderer.
            Renderer.Uninitialize();
            Renderer = null;

            base.DisposeManaged();
        }

        public void OnEventHandler(CadRendererInitializedEvent e)
        {
            if (ZoomStampOnOpen.HasValue)
            {
                // ZoomStampExtension performs rendering operations. Executing it in the current thread causes a crash in the C++.
                // Execution is delayed to the next chance in the message queue to break the rendering startup process.
                var stampId = ZoomStampOnOpen.Value;
                Commander.BeginRun(() => EventAggregator.PublishEvent(new ZoomToStampEvent(stampId)));
                // Cleared at once, so later initialization events do not zoom again; the queued
                // call uses its local copy stampId.
                ZoomStampOnOpen = null;
            }
        }
        
        private void OnDisplaySettingsChanged(object sender, EventArgs e)
        {
            Logger.Debug(nameof(OnDisplaySettingsChanged));

            // this will refresh the image in case the cad window moved to a display like a projector
            Renderer.Invalidate();
        }
    }
}
