/*
 * Drives the main window's info bar: the log list of warnings and errors, the theme switch, the
 * version, the licence warning and the progress display. All services are injected as properties,
 * so they are null in the constructor. Initialize must run after injection. A one-second UI timer
 * copies new lines from Logger.MemoryLogs into the displayed list, newest first. Published
 * progress events set the busy state and the progress value. A two-second timer returns the
 * progress bar to indeterminate when increments stop arriving.
 */
using Telvatec.Syretia.Cad.Contract;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.Settings;
using Telvatec.Syretia.Logic.LicenseChecker.Contract;
using Telvatec.Syretia.Logic.LicenseChecker.Contract.DataClasses;
using Telvatec.Syretia.Ui.Interactivity.Contract;
using Telvatec.Syretia.Ui.SharedViewModels;
using Telvatec.Syretia.Ui.ViewModels.BaseClasses;
using Ninject;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Telvatec.Syretia.Ui.ViewModels
{
    /// <summary>
    /// Splits a log line into type, message and exception at its first two semicolons. Any further
    /// semicolons stay in the exception. For example, "WARN;Disk low" gives Type "WARN", Message
    /// "Disk low" and Exception "WARN Disk low".
    /// </summary>
    public class LogEntry
    {
        public LogEntry(string log)
        {
            // The limit of three parts keeps semicolons inside the exception text intact; Split
            // always returns at least one part, so Type is never null.
            var parts = log.Split(new[] { ';' }, 3);
            Type      = parts.ElementAtOrDefault(0);
            Message   = parts.ElementAtOrDefault(1);
            Exception = parts.ElementAtOrDefault(2);

            // A missing part comes back null from ElementAtOrDefault; a line with no semicolons
            // uses its whole text as the message.
            if (Message.IsNullOrEmpty())
            {
                Message = Type;
            }

            if (Exception.IsNullOrEmpty())
            {
                Exception = $"{Type} {Message}";
            }
        }

        public string Type      { get; set; }
        public string Message   { get; set; }
        public string Exception { get; set; }
    }

    public class MainInfoBarViewModel : ViewModel
        , ISubscriber<ProgramProgressStartEvent>
        , ISubscriber<ProgramProgressIncrementEvent>
        , ISubscriber<ProgramProgressFinishedEvent>
    {
        [Inject]
        public ISettingsManager SettingsManager { get; set; }

        [Inject]
        public ILogging Logger { get; set; }

        [Inject]
        public IDialogService DialogService { get; set; }

        [Inject]
        public IViewModelFactory ViewModelFactory { get; set; }
        
        [Inject]
        public ILicenseChecker LicenseChecker { get; set; }

        [Inject]
        public ILocalization Localization { get; set; }

        [Inject]
        public Workspace Workspace { get; set; }

        private bool _isDarkTheme;
        public bool IsDarkTheme
        {
            get => _isDarkTheme;
            set
            {
                // SetProperty returns true only when the value changes, so the resources are
                // reloaded only on a real switch.
                if (SetProperty(ref _isDarkTheme, value))
                {
                    // Clearing first removes every application resource, so the colour dictionary
                    // and SyretiaResources.xaml must both be added again.
                    Application.Current.Resources.Clear();
                    Application.Current.Resources.MergedDictionaries.Add(
                     new ResourceDictionary { Source = new Uri(value
                                                                    ? "/Telvatec.Syretia.Ui.SharedViews;component/Resources/ColorResourcesDark.xaml"
                                                                    : "/Telvatec.Syretia.Ui.SharedViews;component/Resources/ColorResources.xaml",
                                                               UriKind.Relative) });

                    Application.Current.Resources.MergedDictionaries.Add(
                     new ResourceDictionary {
                                                Source = new Uri("SyretiaResources.xaml",
                                                                 UriKind.Relative)
                                            });
                }
            }
        }

        /// <summary>
        /// Read from the executing assembly's file on every access.
        /// </summary>
        public string Version => FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;

        public ObservableCollection<LogEntry> LogWarningsAndErrors { get; } = new();

        private bool _hasErrors;
        public bool HasErrors
        {
            get => _hasErrors;
            set => SetProperty(ref _hasErrors, value);
        }

        private bool _hasWarnings;
        public bool HasWarnings
        {
            get => _hasWarnings;
            set => SetProperty(ref _hasWarnings, value);
        }

        private int _copiedLogCount = 0;

        public MainInfoBarViewModel()
        {
            // A DispatcherTimer ticks on the dispatcher of the constructing thread, so inserting
            // into the bound collection happens there.
            DispatcherTimer t = new()
                                {
                                    Interval = TimeSpan.FromSeconds(1)
                                };
            t.Tick += (_, _) =>
            {
                // _copiedLogCount is a position in MemoryLogs; clearing the displayed list does
                // not reset it, so cleared entries are not shown again.
                var count = Logger.MemoryLogs.Count;

                if (_copiedLogCount == count)
                {
                    return;
                }
                
                // Each new line is inserted at index 0, so the newest ends up first. If the count
                // grows from 3 to 5, entry 3 goes in first and then entry 4 above it.
                for (int i = _copiedLogCount; i < count; i++)
                {
                    LogWarningsAndErrors.Insert(0, new LogEntry(Logger.MemoryLogs[i]));
                }
                
                // Every listed entry counts as a warning, errors included. HasErrors is set only
                // for entries whose type does not start with "WARN".
                HasWarnings = LogWarningsAndErrors.Any();
                HasErrors   = LogWarningsAndErrors.Any(l => !l.Type.StartsWith("WARN"));
                
                _copiedLogCount = count;
            };
            
            t.Start();

            // System.Timers.Timer raises Elapsed on a pool thread every 2000 ms once started. It
            // is not started here; it starts only when a progress increment arrives.
            _resetProgressIsIndeterminateTimer = new Timer(2000);
            _resetProgressIsIndeterminateTimer.Elapsed += (_, _) =>
            {
                ProgressIsIndeterminate = true;
            };
        }
        /// <summary>
        /// A new command instance is returned on each read.
        /// </summary>
        public ICommand ClearMemoryLogCommand => new DirectCommand(_ =>
        {
            LogWarningsAndErrors.Clear();
            HasWarnings = false;
            HasErrors = false;
        });
        public ICommand ShowLicenseDialogCommand => new DirectCommand(_ => {
                                                                           DialogService.ShowCustomDialog(ViewModelFactory.CreateLicenseViewModel());
                                                                       });
        public ICommand ShowAboutDialogCommand => new DirectCommand(_ => {
                                                                        DialogService.ShowAboutDialog();
                                                                    });

        private double _progressValue;
        private readonly Timer _resetProgressIsIndeterminateTimer;

        public double ProgressValue
        {
            get => _progressValue;
            set => SetProperty(ref _progressValue, value);
        }

        private bool _progressIsIndeterminate = true;
        public bool ProgressIsIndeterminate
        {
            get => _progressIsIndeterminate;
            set => SetProperty(ref _progressIsIndeterminate, value);
        }

        private string _progressMessage;
        public string ProgressMessage
        {
            get => _progressMessage;
            set => SetProperty(ref _progressMessage, value);
        }

        private bool _isBusy;

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                if (SetProperty(ref _isBusy, value))
                {
                    // The cursor is changed asynchronously on the UI dispatcher and reads IsBusy
                    // when it runs, so it follows the latest value. Without an application object,
                    // this step is skipped.
                    Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        Mouse.OverrideCursor = IsBusy ? Cursors.Wait : null;
                    }));
                }
            }
        }
        /// <summary>
        /// Must run after property injection, because it uses LicenseChecker and Localization.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            LicenseChecker.StatusChanged += OnLicenseCheckerOnStatusChanged;
            // The licence is taken before the window opens, so the status it starts with is shown.
            OnLicenseCheckerOnStatusChanged(this, LicenseChecker.Status);
            // A culture change re-runs the handler, so the tooltip text is localized again.
            Localization.SubscribeCultureChangedEvent(delegate (object sender, CultureChangedEventArgs _) {
                 OnLicenseCheckerOnStatusChanged(sender, LicenseChecker.Status);
             });
        }

        private void OnLicenseCheckerOnStatusChanged(object a, LicenseStatus status)
        {
            // With no licence loaded, the warning is shown.
            ShowLicenseWarning    = LicenseChecker.License?.LicenseIsAlmostExpired ?? true;
            LicenseWarningToolTip = LicenseViewModel.GetStatusString(status, LicenseChecker.License, Localization);
        }

        private bool _showLicenseWarning;
        public bool ShowLicenseWarning
        {
            get => _showLicenseWarning;
            set => SetProperty(ref _showLicenseWarning, value);
        }

        private string _licenseWarningToolTip;
        public string LicenseWarningToolTip
        {
            get => _licenseWarningToolTip;
            set => SetProperty(ref _licenseWarningToolTip, value);
        }
        public void OnEventHandler(ProgramProgressStartEvent e)
        {
            // The event's key is looked up in the "UIResources" resource set.
            ProgressMessage   = Localization.GetLocalizedStringFromResource("UIResources", e.MessageKey);
            IsBusy            = true;
        }

        public void OnEventHandler(ProgramProgressIncrementEvent e)
        {
            // NaN means no percentage is known. The bar switches to indeterminate, and the reset
            // timer is left as it is.
            if (double.IsNaN(e.PercentProcessed))
            {
                ProgressIsIndeterminate = true;
                return;
            }

            ProgressIsIndeterminate = false;
            ProgressValue           = e.PercentProcessed;
            // Stop then Start restarts the two-second countdown, so the bar goes back to
            // indeterminate two seconds after the last increment.
            _resetProgressIsIndeterminateTimer.Stop();
            _resetProgressIsIndeterminateTimer.Start();
        }

        public void OnEventHandler(ProgramProgressFinishedEvent e)
        {
            // Only the busy state is cleared; the progress value and message keep their last
            // values.
            IsBusy            = false;
        }
    }
}
