/*
 * Backs a PDF export dialog for either one document version or a whole inspection plan version,
 * chosen by the constructor used. Initialize sets the defaults and builds the characteristic
 * filter view model. Export asks for a target file and then lets that filter view model drive the
 * export, calling CreatePdf with a file name and filter node. For a plan, CreatePdf renders each
 * document into a temporary PDF, merges all pages into the target file with PdfSharp and deletes
 * the temporary files. The page format, orientation and custom width/height setters update one
 * another, so the custom size follows the chosen format and orientation.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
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
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace Telvatec.Syretia.Ui.ViewModels
{
    public class PdfExportViewModel : DialogViewModel
    {
        /// <summary>
        /// Page sizes in mm
        /// </summary>
        private static readonly Dictionary<PageFormatEnum, Size> PageSizes = new Dictionary<PageFormatEnum, Size>{
            { PageFormatEnum.ANSIB, new Size(279,216) },
            { PageFormatEnum.ANSIC, new Size(432,279) },
            { PageFormatEnum.ANSID, new Size(559,432) },
            { PageFormatEnum.ANSIE, new Size(864,559) },
            { PageFormatEnum.ANSIF, new Size(1118,864) },
            { PageFormatEnum.ARCHD, new Size(1016,711) },
            { PageFormatEnum.A0, new Size(1682,1189) },
            { PageFormatEnum.A1, new Size(2378,1682) },
            { PageFormatEnum.A2, new Size(1189,841) },
            { PageFormatEnum.A3, new Size(841,594) },
            { PageFormatEnum.A4, new Size(594,420) },
            { PageFormatEnum.A5, new Size(420,297) },
            { PageFormatEnum.A6, new Size(297,210) },
            { PageFormatEnum.A7, new Size(210,148) },
        };

        /// <summary>
        /// Each constructor sets exactly one of these two fields; CreatePdf and Initialize branch
        /// on which one is non-null.
        /// </summary>
        private readonly DocumentVersion _documentVersion;
        private readonly InspectionPlanVersion _testPlan;
        /// <summary>
        /// These are filled by Ninject property injection after the constructor returns, so they
        /// are null inside the constructors and usable from Initialize onward.
        /// </summary>
        [Inject]
        public ICadCommandsScoper CadCommandsScoper { get; set; }

        [Inject]
        public IDialogService DialogService { get; set; }

        [Inject]
        public ILogging Logger { get; set; }

        [Inject]
        public ILocalization Localization { get; set; }

        [Inject]
        public ISettingsManager SettingsManager { get; set; }

        [Inject]
        public ICharacteristicLogic CharacteristicLogic { get; set; }
        [Inject]
        public ILicenseChecker LicenseChecker { get; set; }
        [Inject]
        public IViewModelFactory ViewModelFactory { get; set; }

        public PdfExportViewModel(InspectionPlanVersion testPlan)
        {
            _testPlan = testPlan;
        }

        public PdfExportViewModel(DocumentVersion documentVersion)
        {
            _documentVersion = documentVersion;
        }

        /// <summary>
        /// Read from the localization service on every get, so it follows the current culture
        /// without a change notification.
        /// </summary>
        public override string DialogTitle => Localization.GetLocalizedStringFromResource("UIResources", "ExportPdfDialogTitle");

        UseCharacteristicFilterViewModel _useFilterViewModel;

        bool _keepOriginalSize;

        bool _currentView;

        PageFormatEnum _pageFormat;

        private double _customWidth;

        private double _customHeight;

        ColorFilterEnum _colorFilter;

        string _pdfTitle;

        string _pdfAuthor;

        string _pdfSubject;

        bool _openAfterExport;

        ICommand _cancelCommand;

        ICommand _exportCommand;

        bool _zoomExtents;

        bool _pageOrientationPortrait;

        bool _pageOrientationLandscape;

        public UseCharacteristicFilterViewModel UseFilterViewModel
        {
            get { return _useFilterViewModel; }
            set { _useFilterViewModel = value; }
        }

        public bool KeepOriginalSize
        {
            get
            {
                return _keepOriginalSize;
            }
            set
            {
                SetProperty(ref _keepOriginalSize, value);
                // CanEditCustomPageSize is derived from KeepOriginalSize, so its change is raised
                // here by hand.
                OnPropertyChanged(nameof(CanEditCustomPageSize));
            }
        }

        public bool CurrentView
        {
            get
            {
                return _currentView;
            }
            set
            {
                SetProperty(ref _currentView, value);
            }
        }

        public bool ZoomExtents
        {
            get { return _zoomExtents; }
            set { SetProperty(ref _zoomExtents, value); }
        }

        public PageFormatEnum PageFormat
        {
            get { return _pageFormat; }
            set
            {
                SetProperty(ref _pageFormat, value);
                OnPropertyChanged(nameof(CanEditCustomPageSize));
                // Every format change recomputes the custom width and height from the page size
                // table.
                UpdateCustomPageFormat();
            }
        }

        private void UpdateCustomPageFormat()
        {
            // Table entries are stored as (larger, smaller) in mm, and the min/max below makes
            // their order irrelevant: for A4 (594,420), portrait gives width 420 and height 594,
            // landscape gives width 594 and height 420. A format missing from the table, such as
            // Custom, keeps the current custom size and only swaps it to match the orientation.
            if (!PageSizes.TryGetValue(PageFormat, out Size current))
            {
                current = new Size(CustomWidth, CustomHeight);
            }

            if (PageOrientationPortrait)
            {
                // Only the field is written here, bypassing the CustomWidth setter, which would
                // run UpdatePageOrientation against the old height and could flip the orientation
                // mid-update. The CustomHeight setter then runs that check once both values are
                // final, and the width change is raised manually.
                _customWidth = Math.Min(current.Width, current.Height);
                CustomHeight = Math.Max(current.Width, current.Height);
                OnPropertyChanged(nameof(CustomWidth));
            }
            else
            {
                _customWidth = Math.Max(current.Width, current.Height);
                CustomHeight = Math.Min(current.Width, current.Height);
                OnPropertyChanged(nameof(CustomWidth));
            }
        }

        private void UpdatePageOrientation()
        {
            // A size that contradicts the selected orientation switches on the other orientation
            // flag, and that setter reruns UpdateCustomPageFormat. For example, 300×200 while
            // portrait sets PageOrientationLandscape. Equal width and height change nothing.
            if (CustomWidth > CustomHeight && PageOrientationPortrait)
            {
                PageOrientationLandscape = true;
            }
            else if (CustomHeight > CustomWidth && PageOrientationLandscape)
            {
                PageOrientationPortrait = true;
            }
        }

        public IEnumerable<PageFormatEnum> PageFormats
        {
            get
            {
                // Original is left out of the selectable formats; CreateSinglePdf uses it only
                // through KeepOriginalSize.
                return ((IEnumerable<PageFormatEnum>)Enum.GetValues(typeof(PageFormatEnum)))
                    .Cast<PageFormatEnum>().Where(f => f != PageFormatEnum.Original);
            }
        }

        public bool PageOrientationPortrait
        {
            get { return _pageOrientationPortrait; }
            set
            {
                // The page size is recomputed only when SetProperty reports an actual change, so
                // setting the same value again triggers no recalculation.
                if (SetProperty(ref _pageOrientationPortrait, value))
                {
                    UpdateCustomPageFormat();
                }
            }
        }

        public bool PageOrientationLandscape
        {
            get { return _pageOrientationLandscape; }
            set
            {
                if (SetProperty(ref _pageOrientationLandscape, value))
                {
                    UpdateCustomPageFormat();
                }
            }
        }

        public double CustomWidth
        {
            get
            {
                return _customWidth;
            }
            set
            {
                if (SetProperty(ref _customWidth, value))
                {
                    UpdatePageOrientation();
                }
            }
        }

        public double CustomHeight
        {
            get
            {
                return _customHeight;
            }
            set
            {
                if (SetProperty(ref _customHeight, value))
                {
                    UpdatePageOrientation();
                }
            }
        }

        public ColorFilterEnum ColorFilter
        {
            get { return _colorFilter; }
            set { SetProperty(ref _colorFilter, value); }
        }

        public IEnumerable<ColorFilterEnum> ColorFilters { get { return Enum.GetValues(typeof(ColorFilterEnum)).Cast<ColorFilterEnum>(); } }

        public string PdfTitle
        {
            get { return _pdfTitle; }
            set { SetProperty(ref _pdfTitle, value); }
        }

        public string PdfAuthor
        {
            get { return _pdfAuthor; }
            set { SetProperty(ref _pdfAuthor, value); }
        }

        public string PdfSubject
        {
            get { return _pdfSubject; }
            set { SetProperty(ref _pdfSubject, value); }
        }

        public bool OpenAfterExport
        {
            get { return _openAfterExport; }
            set { SetProperty(ref _openAfterExport, value); }
        }

        public bool ExportTextAsGeometry
        {
            // Backed by the settings manager rather than a field, and CreateSinglePdf reads the
            // same setting.
            get { return SettingsManager.Settings.PdfExportTextAsGeometry.Value; }
            set
            {
                // Returning early on an unchanged value avoids a redundant write and change
                // notification.
                if (SettingsManager.Settings.PdfExportTextAsGeometry.Value == value)
                {
                    return;
                }

                SettingsManager.Settings.PdfExportTextAsGeometry.Value = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The custom size is editable only when Custom is selected and the original size is not
        /// being kept.
        /// </summary>
        public bool CanEditCustomPageSize => PageFormat == PageFormatEnum.Custom && !KeepOriginalSize;

        public ICommand CancelCommand => _cancelCommand ?? (_cancelCommand = new DirectCommand(Cancel));

        /// <summary>
        /// The command parameter is ignored.
        /// </summary>
        public ICommand ExportCommand => _exportCommand ?? (_exportCommand = new DirectCommand(_ => Export()));

        /// <summary>
        /// Must run after injection, because it uses ViewModelFactory and the property setters call
        /// into Localization-independent but injected-dependent code. Order matters: PageFormat =
        /// A5 is set while both orientation flags are false, so the landscape branch gives width
        /// 420 and height 297. Setting PageOrientationLandscape afterwards recomputes the same
        /// values.
        /// </summary>
        public override void Initialize()
        {
            UseFilterViewModel = _documentVersion != null
                ? ViewModelFactory.CreateUseCharacteristicFilterViewModel(_documentVersion)
                : ViewModelFactory.CreateUseCharacteristicFilterViewModel(_testPlan);
            KeepOriginalSize = true;
            CurrentView = false;
            ZoomExtents = true;
            PageFormat = PageFormatEnum.A5;
            PageOrientationLandscape = true;
            ColorFilter = ColorFilterEnum.All;
            OpenAfterExport = true;

            // The fallbacks read _testPlan only when it is set; otherwise the value stays null.
            PdfTitle = _documentVersion?.OriginalFileName ?? (_testPlan != null ? $"{_testPlan.Title} ({_testPlan.Version})" : null);
            PdfAuthor = Environment.UserName;
            PdfSubject = _documentVersion?.InspectionPlanVersion?.Title ?? _testPlan?.Project.Title;
        }

        private void Cancel(object obj)
        {
            CloseResultDialog(false);
        }

        private void Export()
        {
            var title = DialogTitle;
            var dialogSettings = new SaveFileDialogSettings
            {
                Title = title,
                DefaultExt = "pdf",
                Filter = new[] { "pdf" },
                InitialDirectory = (string)SettingsManager.Settings.RecentExportPath,
                FileName = Path.ChangeExtension(PdfTitle ?? "Export", "pdf"),
            };

            // A null or false result means the user cancelled, and the method returns before any
            // progress event is published.
            var result = DialogService.ShowSaveFileDialog(dialogSettings);

            if (!result.HasValue || !result.Value)
            {
                return;
            }

            try
            {
                PublishEvent(new ProgramProgressStartEvent(
                    "Progress_ExportPdf"));
                // The path is read from dialogSettings.FileName after the dialog closes, so the
                // chosen path is expected there. The filter view model decides which files
                // CreatePdf writes and returns the paths to open.
                var filesToOpen = UseFilterViewModel.Export(dialogSettings.FileName, CreatePdf);
                if (OpenAfterExport)
                {
                    // Only files that actually exist on disk are launched.
                    foreach (var file in filesToOpen.Where(File.Exists))
                    {
                        Process.Start(file);
                    }
                }

                CloseResultDialog(true);
                // The directory is remembered only after an export that did not throw.
                SettingsManager.Settings.RecentExportPath.Value = Path.GetDirectoryName(dialogSettings.FileName);
            }
            catch (IOException fEx) when ((fEx.HResult & 0xFFFF) == 32)
            {
                // A low HResult word of 32 is the Windows sharing-violation code, meaning the
                // target file is open in another program. For example, 0x80070020 & 0xFFFF gives
                // 0x20, which is 32.
                Logger.Warn(fEx,
                    "File could not be written because the file is opened");
                DialogService.ShowConfirmation(Localization.GetLocalizedStringFromResource("UIResources", "ErrorFileOverwriteContent", dialogSettings.FileName),
                    Localization.GetLocalizedStringFromResource("UIResources", "ErrorExportFailedTitle"),
                    MessageBoxButtonEnum.Ok,
                    MessageBoxImage.Warning);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                DialogService.ShowConfirmation(Localization.GetLocalizedStringFromResource("UIResources", "ErrorExportFailedContent"),
                    Localization.GetLocalizedStringFromResource("UIResources", "ErrorExportFailedTitle"),
                    MessageBoxButtonEnum.Ok,
                    MessageBoxImage.Error);
            }
            finally
            {
                // Runs on every path after the start event, including both failure branches, so
                // the progress indicator always ends.
                PublishEvent(new ProgramProgressFinishedEvent(""));
            }
        }

        private void CreatePdf(string filename, ExportFilterNode exportFilterNode)
        {
            // A single document is rendered straight to the requested file name.
            if (_documentVersion != null)
            {
                CreateSinglePdf(_documentVersion, filename,
                    exportFilterNode);
            }
            else if (_testPlan != null)
            {
                // ToList renders every temporary PDF once. The list is enumerated twice, for
                // merging and for deletion, and a lazy query would render everything again on the
                // second pass.
                var singles = _testPlan.DocumentVersions.Select(doc =>
                {
                    // Gives each document its own random name in the temp folder, with the random
                    // extension replaced by .pdf.
                    var singleName = Path.Combine(SpecialFolders.TempPath, Path.GetFileNameWithoutExtension(Path.GetRandomFileName()) + ".pdf");
                    CreateSinglePdf(doc, singleName, exportFilterNode);
                    return singleName;
                }).ToList();
                using (var pdfDocument = new PdfDocument())
                {
                    // PdfSharp stores the version as the PDF version times ten, so 15 means PDF
                    // 1.5.
                    pdfDocument.Version = 15;
                    foreach (var single in singles)
                    {
                        // PdfSharp needs Import mode to copy pages from this file into another
                        // document.
                        using (var part = PdfReader.Open(single, PdfDocumentOpenMode.Import))
                        {
                            for (var i = 0; i < part.PageCount; i++)
                            {
                                pdfDocument.AddPage(part.Pages[i]);
                            }
                        }
                    }

                    // The metadata is set on the merged document itself, just before saving.
                    pdfDocument.Info.Title = PdfTitle;
                    pdfDocument.Info.Author = PdfAuthor;
                    pdfDocument.Info.Subject = PdfSubject;
                    pdfDocument.Save(filename);
                    // The temporary files are deleted only after Save returns.
                    foreach (var single in singles)
                    {
                        File.Delete(single);
                    }
                }
            }

            // Published after either branch, and also when neither source is set.
            this.PublishEvent(new CharacteristicListForceFullRebuildEvent());
        }

        private void CreateSinglePdf(DocumentVersion document, string filename, ExportFilterNode filter)
        {
            var exportParameters = new ExportParameterPdf
            {
                FilePath = filename,
                PageFormat = KeepOriginalSize ? PageFormatEnum.Original : PageFormat,
                PageOrientation = PageOrientationPortrait ? PageOrientation.Portrait : PageOrientation.Landscape,
                ZoomToExtentsMode = ZoomExtents,
                PageParameters = new[]
                {
                    new PageParameter
                    {
                        // The custom size is passed even when a named or original format is
                        // chosen.
                        PaperWidth = CustomWidth,
                        PaperHeight = CustomHeight
                    }
                },
                ColorPolicy = ColorFilter,
                Title = PdfTitle,
                Author = PdfAuthor,
                Subject = PdfSubject,
                DemoExport = LicenseChecker.IsDemo,
                TtfTextAsGeometry = SettingsManager.Settings.PdfExportTextAsGeometry.Value,
                IncludeOffLayers = false
            };

            ICadCommands cadCommands = CadCommandsScoper.Get(document);
            // ShowAnnotations returns the previous visibility, which is restored after export.
            // Annotations are shown only when the export setting is on and the pro option is
            // licensed.
            var oldAnnotationVisibility = cadCommands.ShowAnnotations((bool)SettingsManager.Settings.ExportAnnotations && LicenseChecker.HasProOption);
            // The named selection is cleared before export and brought back afterwards by
            // SelectionSelectPrevious with Restore.
            cadCommands.SelectionSetClear("SelectedStamps");

            var characteristics = CharacteristicLogic.Get(document);

            if (filter != null)
            {
                // Stamps that pass the filter are shown and the rest are hidden, so only the
                // filtered characteristics appear in the PDF.
                var filtered = filter.GetFilteredStampHandles(characteristics);
                var unfiltered = filter.GetUnfilteredStampHandles(characteristics);
                cadCommands.SetStampsVisibility(filtered, true);
                cadCommands.SetStampsVisibility(unfiltered, false);
            }
            else
            {
                // With no filter, every stamp of the document is made visible.
                var all = FilterNode.GetAllStampHandles(characteristics);
                cadCommands.SetStampsVisibility(all, true);
            }

            cadCommands.ExportPdf(exportParameters);
            cadCommands
                .SelectionSelectPrevious(SelectOptionFlags.Restore, "SelectedStamps");
            // Puts annotation visibility back to the value it had before this export.
            cadCommands.ShowAnnotations(oldAnnotationVisibility);
        }
    }
}
