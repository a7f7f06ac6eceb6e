/*
 * Dialog view model that exports a CAD document version to SVG. The constructor sets export
 * defaults, and Initialize builds the characteristic filter view model that Export later relies
 * on, so Initialize must run before the export command. Export asks for a target file, closes the
 * dialog and wraps the actual work in progress start/finish events. CreateSvg hides or shows
 * stamps according to each filter the filter view model supplies and writes one SVG per callback.
 * Afterwards it restores the selection and annotation state, requests a characteristic list
 * rebuild and can open the result.
 */
using System.Diagnostics;
using System.IO;
using System.Windows.Input;
using Telvatec.Syretia.Cad.Contract;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataClasses;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.CrossCutting.Settings;
using Telvatec.Syretia.Logic;
using Telvatec.Syretia.Logic.CadCommands.Contract;
using Telvatec.Syretia.Logic.LicenseChecker.Contract;
using Telvatec.Syretia.Ui.Interactivity.Contract;
using Telvatec.Syretia.Ui.SharedViewModels;
using Telvatec.Syretia.Ui.ViewModels.BaseClasses;
using Ninject;

namespace Telvatec.Syretia.Ui.ViewModels
{
    public class SvgExportViewModel : DialogViewModel
    {
        /// <summary>
        /// The document version whose CAD commands, characteristics and original file name drive
        /// the export.
        /// </summary>
        private readonly DocumentVersion _documentVersion;
        private bool _openAfterExport;
        private bool _monochromeMode;
        private SvgExportFlags _exportFlags;

        [Inject]
        public ICadCommandsScoper CadCommandsScoper { get; set; }

        [Inject]
        public IDialogService DialogService { get; set; }

        [Inject]
        public ILocalization Localization { get; set; }

        [Inject]
        public ICharacteristicLogic CharacteristicLogic { get; set; }

        [Inject]
        public ILicenseChecker LicenseChecker { get; set; }

        [Inject]
        public IViewModelFactory ViewModelFactory { get; set; }

        [Inject]
        public ISettingsManager SettingsManager { get; set; }


        public override string DialogTitle => Localization.GetLocalizedStringFromResource("UIResources", "ExportSvgDialogTitle");
        public UseCharacteristicFilterViewModel UseFilterViewModel { get; private set; }
        public bool OpenAfterExport
        {
            get => _openAfterExport;
            set => SetProperty(ref _openAfterExport, value);
        }

        public bool MonochromeMode
        {
            get => _monochromeMode;
            set => SetProperty(ref _monochromeMode, value);
        }

        public SvgExportFlags ExportFlags
        {
            get => _exportFlags;
            set => SetProperty(ref _exportFlags, value);
        }
        public ICommand CancelCommand => _cancelCommand ?? (_cancelCommand = new DirectCommand(Cancel));

        public ICommand ExportCommand => _exportCommand ??
                                         (_exportCommand = new DirectCommand(_ => Export()));

        /// <summary>
        /// Defaults are colour export flags combined with monochrome mode on and opening the file
        /// after export.
        /// </summary>
        public SvgExportViewModel(DocumentVersion documentVersion)
        {
            _documentVersion = documentVersion;
            ExportFlags = SvgExportFlags.Color;
            MonochromeMode = true;
            OpenAfterExport = true;
        }

        public override void Initialize()
        {
            base.Initialize();
            // Uses the injected factory, which is only available after construction, which is why
            // this is created here and not in the constructor.
            UseFilterViewModel = ViewModelFactory.CreateUseCharacteristicFilterViewModel(_documentVersion);
        }

        private void Cancel(object obj)
        {
            CloseResultDialog(false);
        }


        ICommand _cancelCommand;
        ICommand _exportCommand;

        private void Export()
        {
            // The suggested file name is the document's original name with its extension replaced
            // by svg.
            var settings = new SaveFileDialogSettings
            {
                DefaultExt = "svg",
                Filter = new[] { "svg" },
                FileName = Path.ChangeExtension(_documentVersion.OriginalFileName, "svg"),
                InitialDirectory = SettingsManager.Settings.RecentExportPath
            };

            var result = DialogService.ShowSaveFileDialog(settings, false);
            // The dialog result can be false or null; both abort without closing this dialog.
            if (result != true)
                return;
            // The dialog is closed with a positive result before the export runs, and the progress
            // events frame the work only.
            CloseResultDialog(true);
            PublishEvent(new ProgramProgressStartEvent("Progress_ExportSvg"));
            try
            {
                CreateSvg(settings.FileName);
            }
            finally
            {
                // Runs even if CreateSvg throws, so the progress indicator is always ended.
                PublishEvent(new ProgramProgressFinishedEvent(""));
            }
        }
                                  
        void CreateSvg(string filename)
        {
            try
            {
                var cadCommands = CadCommandsScoper.Get(_documentVersion);
                // Annotations are enabled only when the export setting is on and the pro option is
                // licensed; the returned value is kept and passed back to ShowAnnotations once the
                // export is done.
                bool additionalTexts = cadCommands.ShowAnnotations(SettingsManager.Settings.ExportAnnotations && LicenseChecker.HasProOption);
                // Clears the named selection set so selected stamps are not highlighted in the
                // export; SelectionSelectPrevious below restores it.
                cadCommands.SelectionSetClear("SelectedStamps");

                var characteristics = CharacteristicLogic.Get(_documentVersion);

                // The callback receives a target file and a filter and may run more than once;
                // each call sets stamp visibility before exporting.
                UseFilterViewModel.Export(filename, (file, filter) =>
                {
                    // Without a filter every stamp is made visible.
                    if (filter == null)
                    {
                        var all = FilterNode.GetAllStampHandles(characteristics);
                        cadCommands.SetStampsVisibility(all, true, false);
                    }
                    else
                    {
                        // With a filter, matching stamps are shown and all the other stamps are
                        // hidden, so only filtered stamps appear in the SVG.
                        var allowed = filter.GetFilteredStampHandles(characteristics);
                        var forbidden = filter.GetUnfilteredStampHandles(characteristics);
                        cadCommands.SetStampsVisibility(allowed, true, false);
                        cadCommands.SetStampsVisibility(forbidden, false, false);
                    }

                    // The demo flag comes from the license checker, so demo installations pass it
                    // on to the SVG export.
                    ExportParameterSvg parameter = new ExportParameterSvg
                    {
                        FileName = file,
                        MonochromeMode = this.MonochromeMode,
                        ExportFlags = ExportFlags,
                        DemoExport = LicenseChecker.IsDemo,
                    };
                    cadCommands.ExportSvg(parameter);
                });
                // Restores the selection and annotation state that was changed before the export.
                cadCommands.SelectionSelectPrevious(SelectOptionFlags.Finalize, "SelectedStamps");
                cadCommands.ShowAnnotations(additionalTexts);

                // Stamp visibility was altered by the export, so the characteristic list is asked
                // for a full rebuild.
                PublishEvent(new CharacteristicListForceFullRebuildEvent());

                // The file is opened with its associated program only if it actually exists after
                // the export.
                if (OpenAfterExport && File.Exists(filename))
                {
                    Process.Start(filename);
                }
            }
            catch (CommandFailedException e)
            {
                // CAD command failures are shown in an exception dialog instead of propagating to
                // Export.
                DialogService.ShowExceptionDialog(e);
            }
        }
    }
}
