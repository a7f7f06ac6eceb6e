/*
 * Drives the export dialog for an inspection plan version, where the target format in the shared
 * TargetParameter decides the title, file extensions, header data and how the destination is asked
 * for. Initialize reads settings, the license and the Excel templates and builds the attribute
 * view models, so it needs the injected properties set first. Export gets the destination from a
 * folder or save dialog, or none for clipboard and direct-to-Excel. It then writes edited
 * attributes back into the plan version and saves it, stores the user's choices in settings, and
 * runs the export on a background task. That task calls ExportInternal once, or lets
 * UseCharacteristicFilterViewModel call it once per export filter, each time with a rewritten path
 * and filter.
 */
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.CrossCutting.Settings;
using Telvatec.Syretia.Logic;
using Telvatec.Syretia.Logic.Exporter.Contract;
using Telvatec.Syretia.Logic.LicenseChecker.Contract;
using Telvatec.Syretia.Ui.Interactivity.Contract;
using Telvatec.Syretia.Ui.ViewModels.BaseClasses;
using Telvatec.Syretia.Ui.SharedViewModels;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Telvatec.Syretia.Cad.Contract;
using Ninject;
using Clipboard = System.Windows.Clipboard;

namespace Telvatec.Syretia.Ui.ViewModels
{
    public class ExportInspectionPlanViewModel : DialogViewModel, IExportInspectionPlanViewModel
    {
        /// <summary>
        /// Shared mutable export request: Export and the filter callback set its Path, Filter,
        /// headers, TemplatePath and ExportAnnotations before each exporter call.
        /// </summary>
        private readonly TargetParameter _targetParameter;
        /// <summary>
        /// May be null; then no attributes or filter view model are built and no plan version is
        /// updated.
        /// </summary>
        private readonly InspectionPlanVersion _inspectionPlanVersion;
        private ICommand _cancelCommand;
        private ICommand _exportCommand;
        /// <summary>
        /// Starts true and is switched off while a background export runs, then back on in
        /// ExportInternal's finally block.
        /// </summary>
        private bool _enabled = true;

        public ExportInspectionPlanViewModel(InspectionPlanVersion inspectionPlanVersion, TargetParameter targetParameter)
        {
            // Only the target parameter is required; every format check and the dialog title read
            // it.
            _targetParameter = targetParameter ?? throw new NullReferenceException(nameof(targetParameter));
            _inspectionPlanVersion = inspectionPlanVersion;
        }

        public override void Initialize()
        {
            base.Initialize();
            // Fills in a language only when the caller gave none, using the two-letter code of the
            // current UI culture.
            if (_targetParameter.LanguageCode == null)
            {
                _targetParameter.LanguageCode = Localization.CurrentCulture.TwoLetterISOLanguageName;
            }

            ShowExcel = SettingsManager.Settings.OpenExcelAfterExport.Value;
            TransferDirectlyToExcel = SettingsManager.Settings.TransferDirectlyToExcel;
            ExcelReportsList = LoadReports();
            SelectedExcelReport = SettingsManager.Settings.RecentExcelExportTemplate.Value;

            IsProVersion = LicenseChecker.HasProOption;

            if (_inspectionPlanVersion != null)
            {
                var attributes = InspectionPlanVersionLogic.GetAttributes(_inspectionPlanVersion);
                // CSV and DFD exports offer only attributes whose keys appear in the CSV key set;
                // other formats show every attribute of the plan version.
                if (IsCsvOrDfdExport)
                {
                    Attributes = attributes
                        .Where(a => DefaultInspectionPlanVersionAttributes.CsvKeys.Contains(a.Key))
                        .Select(ViewModelFactory.CreateInspectionPlanVersionAttributeViewModel)
                        .ToList();
                }
                else
                {
                    Attributes = attributes.Select(ViewModelFactory.CreateInspectionPlanVersionAttributeViewModel).ToList();
                }

                // Created only for a plan version; Export falls back to a single unfiltered
                // ExportInternal call when this stays null.
                UseFilterViewModel = ViewModelFactory.CreateUseCharacteristicFilterViewModel(_inspectionPlanVersion);
            }
        }

        #region Injection

        [Inject]
        public ILocalization Localization { get; set; }

        [Inject]
        public ILogging Logger { get; set; }

        [Inject]
        public ISettingsManager SettingsManager { get; set; }

        [Inject]
        public IDialogService DialogService { get; set; }

        [Inject]
        public IExporter[] Exporters { get; set; }

        [Inject]
        public InspectionPlanVersionLogic InspectionPlanVersionLogic { get; set; }

        [Inject]
        public IViewModelFactory ViewModelFactory { get; set; }

        [Inject]
        public ILicenseChecker LicenseChecker { get; set; }

        #endregion

        #region Properties

        /// <summary>
        /// Format checks compare case-insensitively, so "csv" and "CSV" both match.
        /// </summary>
        public bool IsCsvExport => "CSV".Equals(_targetParameter.Format, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// When the header row setting is off, a CSV export writes no header, so the attribute
        /// editor is hidden through ShowAttributes.
        /// </summary>
        public bool IsCsvExportWithoutHeader => IsCsvExport && !SettingsManager.Settings.CsvExportHeaderRow.Value;

        public bool IsDfdExport => "DFD".Equals(_targetParameter.Format, StringComparison.OrdinalIgnoreCase);

        public bool IsExcelExport => "EXCEL".Equals(_targetParameter.Format, StringComparison.OrdinalIgnoreCase);

        public bool IsCsvOrDfdExport => IsCsvExport || IsDfdExport;

        /// <summary>
        /// Requires ExportHint to equal MultiExport exactly, whereas DialogTitle only tests the
        /// flag.
        /// </summary>
        public bool IsDfdMultiFileExport => IsDfdExport && _targetParameter.ExportHint == ExportHints.MultiExport;

        /// <summary>
        /// Takes the first exporter that accepts "png" and asks whether it also accepts the target
        /// format; false when no exporter accepts "png".
        /// </summary>
        public bool IsGraphicsExport =>
                Exporters.FirstOrDefault(e => e.CanExport("png"))?.CanExport(_targetParameter.Format) ?? false;

        public bool ShowAttributes => !IsCsvExportWithoutHeader && !IsGraphicsExport;

        public bool IsProVersion { get => _isProVersion; set => SetProperty(ref _isProVersion, value); }

        public bool Enabled { get => _enabled; set => SetProperty(ref _enabled, value); }

        public override string DialogTitle
        {
            get
            {
                // Format is upper-cased, so "jsonv1" and "JsonV1" hit the same case; an unmatched
                // or null format falls through to the graphics check and then the generic title.
                switch (_targetParameter.Format?.ToUpper())
                {
                    case "JSONV1":
                    case "JSONV2":
                        return Localization.GetLocalizedStringFromResource("UIResources", "ToJson");

                    case "CSV":
                        return Localization.GetLocalizedStringFromResource("UIResources", "ToCsv");

                    case "DFD":
                        return Localization.GetLocalizedStringFromResource("UIResources",
                            _targetParameter.ExportHint.HasFlag(ExportHints.MultiExport) ? "ToMultipleDFD" : "ToDFD");

                    case "EXCEL":
                        return Localization.GetLocalizedStringFromResource("UIResources", "ToExcel");
                }

                if (IsGraphicsExport)
                {
                    // The Mode value "Drawing", in any letter case, selects the drawing title; any
                    // other mode gets the stamps title.
                    return string.Equals(_targetParameter.Mode, "Drawing", StringComparison.InvariantCultureIgnoreCase)
                        ? Localization.GetLocalizedStringFromResource("UIResources", "ToGraphicDrawing")
                        : Localization.GetLocalizedStringFromResource("UIResources", "ToGraphicStamps");
                }

                return Localization.GetLocalizedStringFromResource("UIResources", "GenericExportFilterDialogTitle");
            }
        }

        public UseCharacteristicFilterViewModel UseFilterViewModel { get; private set; }

        /// <summary>
        /// Offered only for graphics exports, and there only when annotations are enabled in
        /// settings or the license is a demo.
        /// </summary>
        public bool ShowAnnotationsExportOption =>
            IsGraphicsExport && (SettingsManager.Settings.AnnotationsEnabled.Value || LicenseChecker.IsDemo);

        #endregion

        #region Commands

        /// <summary>
        /// Created lazily on first access and reused afterwards.
        /// </summary>
        public ICommand CancelCommand => _cancelCommand ?? (_cancelCommand = new DirectCommand(Cancel));

        private void Cancel(object obj)
        {
            CloseResultDialog(false);
        }

        /// <summary>
        /// Excel exports can run only when at least one template was found; other formats can
        /// always run.
        /// </summary>
        public ICommand ExportCommand => _exportCommand ?? (_exportCommand =
            new DirectCommand(Export, _ => !IsExcelExport || ExcelReportsList.Any()));

        private bool _isProVersion;

        #endregion

        #region Methods

        /// <summary>
        /// JSONV2 exports skip the settings dialog entirely.
        /// </summary>
        public bool ShowExportSettings => !_targetParameter.Format.Equals("JSONV2", StringComparison.OrdinalIgnoreCase);

        public List<InspectionPlanVersionAttributeViewModel> Attributes { get; set; }

        public void ShowExportDialog()
        {
            // With settings hidden, Export runs at once without showing this dialog.
            if (ShowExportSettings)
            {
                DialogService.ShowCustomDialog(this);
            }
            else
            {
                Export(null);
            }
        }

        /// <summary>
        /// Returns the file names of .xltx templates followed by .xltm templates in the configured
        /// reports folder, sorted with NaturalOrderComparer. A blank or missing folder, or any
        /// exception, yields an empty list and sets NoExcelTemplatesWarning, which in turn disables
        /// ExportCommand for Excel.
        /// </summary>
        private List<string> LoadReports()
        {
            var reportList = new List<string>();

            try
            {
                // check if directory exists
                if (string.IsNullOrWhiteSpace(SettingsManager.Settings.ExcelReportsPath)
                    || !Directory.Exists(SettingsManager.Settings.ExcelReportsPath))
                {
                    Logger.Error("Directory does not exist: {0}", SettingsManager.Settings.ExcelReportsPath.Value);
                    NoExcelTemplatesWarning = string.Format(
                        Localization.GetLocalizedStringFromResource("UIResources", "ExportToExcelNoTemplateMessage"),
                        SettingsManager.Settings.ExcelReportsPath.Value);
                    return reportList;
                }

                var xltxReports = Directory.GetFiles(SettingsManager.Settings.ExcelReportsPath, "*.xltx").Select(Path.GetFileName).ToList();
                var xltmReports = Directory.GetFiles(SettingsManager.Settings.ExcelReportsPath, "*.xltm").Select(Path.GetFileName).ToList();

                reportList.AddRange(xltxReports);
                reportList.AddRange(xltmReports);
                reportList.Sort(new NaturalOrderComparer());
            }
            catch (Exception ex)
            {
                NoExcelTemplatesWarning = string.Format(
                    Localization.GetLocalizedStringFromResource("UIResources", "ExportToExcelNoTemplateMessage"),
                    SettingsManager.Settings.ExcelReportsPath.Value);
                Logger.Error(ex);
            }

            return reportList;
        }

        private List<string> _excelReportsList;

        public List<string> ExcelReportsList { get => _excelReportsList; set => SetProperty(ref _excelReportsList, value); }

        private string _selectedExcelReport;

        public string SelectedExcelReport { get => _selectedExcelReport; set => SetProperty(ref _selectedExcelReport, value); }

        private bool _showExcel;

        public bool ShowExcel { get => _showExcel; set => SetProperty(ref _showExcel, value); }

        private bool _transferDirectlyToExcel;

        public bool TransferDirectlyToExcel { get => _transferDirectlyToExcel; set => SetProperty(ref _transferDirectlyToExcel, value); }

        private string _noExcelTemplatesWarning;

        public string NoExcelTemplatesWarning
        {
            get => _noExcelTemplatesWarning;
            set => SetProperty(ref _noExcelTemplatesWarning, value);
        }

        /// <summary>
        /// The first entry is the default extension for the save dialog; unknown formats get an
        /// empty array.
        /// </summary>
        public string[] FileExtensions
        {
            get
            {
                switch (_targetParameter.Format?.ToUpper())
                {
                    case "JSONV1":
                    case "JSONV2":
                        return new[] { "json" };

                    case "CSV":
                        return new[] { "csv" };

                    case "DFD":
                        return new[] { "dfd", "dfq" };

                    case "EXCEL":
                        // Excel exports can also be saved as CSV.
                        return new[] { "xlsx", "xls", "xlsm", "csv" };

                    default:
                        return new string[0];
                }
            }
        }

        /// <summary>
        /// Opens in the most recently used export folder, and the title matches the dialog title.
        /// </summary>
        private SaveFileDialogSettings CreateSaveFileDialog(string defaultExtension)
        {
            return new SaveFileDialogSettings
            {
                Title = DialogTitle,
                DefaultExt = defaultExtension,
                Filter = FileExtensions,
                SelectedExt = defaultExtension,
                AddExtension = true,
                InitialDirectory = SettingsManager.Settings.RecentExportPath
            };
        }

        private void Export(object obj)
        {
            Logger.Trace("Export");

            // The annotation choice is copied from settings on every export.
            _targetParameter.ExportAnnotations = SettingsManager.Settings.ExportAnnotations;

            // Multi-file DFD and graphics exports write several files, so a folder is requested
            // instead of a single file name.
            if (IsDfdMultiFileExport || IsGraphicsExport)
            {
                var dialogSettings = new FolderBrowserDialogSettings { SelectedPath = SettingsManager.Settings.RecentExportPath };
                var result = DialogService.ShowFolderBrowserDialog(dialogSettings);

                // Only an explicit false cancels; a result without a value carries on with the
                // folder in the settings.
                if (result.HasValue && !result.Value)
                {
                    return;
                }

                SettingsManager.Settings.RecentExportPath.Value = dialogSettings.SelectedPath;
                // A trailing backslash marks the path as a folder, which the filter view model
                // treats as a directory because it has no extension.
                _targetParameter.Path = dialogSettings.SelectedPath + "\\";
            }
            else if (_targetParameter.ExportHint != ExportHints.CopyToClipboard)
            {
                if (IsExcelExport && SettingsManager.Settings.UseExcelForTableExport.Value && TransferDirectlyToExcel)
                {
                    // A null path tells the exporter to send the data straight to Excel without a
                    // file.
                    _targetParameter.Path = null;
                }
                else
                {
                    var ext = FileExtensions.FirstOrDefault();

                    if (IsExcelExport)
                    {
                        // The template's extension is turned into a workbook extension by swapping
                        // 't' for 's', for example "xltx" to "xlsx" and "xltm" to "xlsm". Anything
                        // missing from FileExtensions falls back to "xlsx".
                        ext = Path.GetExtension(SelectedExcelReport)?.TrimStart('.').Replace('t', 's');

                        if (string.IsNullOrEmpty(ext) || !FileExtensions.Contains(ext))
                        {
                            ext = FileExtensions.First();
                        }
                    }
                    else if (IsDfdExport)
                    {
                        // DFD uses the extension remembered from the last DFD save, for example
                        // "dfq", otherwise "dfd".
                        ext = SettingsManager.Settings.DfdFileExtension?.Value ?? FileExtensions.FirstOrDefault();
                    }

                    var filedialog = CreateSaveFileDialog(ext);

                    // Anything other than true, including a dialog with no result, stops the
                    // export.
                    if (DialogService.ShowSaveFileDialog(filedialog, false) != true)
                    {
                        return;
                    }

                    SettingsManager.Settings.RecentExportPath.Value = Path.GetDirectoryName(filedialog.FileName);
                    _targetParameter.Path = filedialog.FileName;

                    if (IsDfdExport)
                    {
                        // Remembers the extension the user actually chose so that the next DFD
                        // export defaults to it.
                        SettingsManager.Settings.DfdFileExtension.Value =
                            Path.GetExtension(filedialog.FileName).TrimStart('.');
                    }
                }
            }

            // Header fields come from the edited attribute view models through GetAttribute; a
            // missing attribute becomes an empty string.
            if (IsCsvExport && SettingsManager.Settings.CsvExportHeaderRow.Value)
            {
                _targetParameter.CsvHeader = new CsvHeader
                {
                    PartNumber = GetAttribute("PartNumber"),
                    PartDescription = GetAttribute("Title"),
                    PartAmendmentStatus = GetAttribute("RevisionPart"),
                    DrawingNumber = GetAttribute("DrawingNumber"),
                    DrawingChange = GetAttribute("DrawingRevision"),
                    Remark = GetAttribute("TestPlanComment"),
                };
            }
            else if (IsDfdExport)
            {
                _targetParameter.DfdHeader = new DfdHeader
                {
                    PartNumber = GetAttribute("PartNumber"),
                    PartDescription = GetAttribute("Title"),
                    PartAmendmentStatus = GetAttribute("RevisionPart"),
                    DrawingNumberAmendment = GetAttribute("DrawingRevision"),
                    DrawingNumberText = GetAttribute("DrawingNumber"),
                    Remark = GetAttribute("TestPlanComment")
                };
            }

            if (_inspectionPlanVersion != null)
            {
                // Reloads the plan version's attributes, overwrites each one whose key has an
                // edited view model, then keeps only those whose value passes NotNullAny before
                // saving the plan version.
                var attributes = InspectionPlanVersionLogic.GetAttributes(_inspectionPlanVersion).ToList();

                foreach (var attribute in attributes)
                {
                    var viewModel = Attributes.FirstOrDefault(a => a.Attribute.Key.Equals(attribute.Key));

                    if (viewModel != null)
                    {
                        attribute.Value = viewModel.Attribute.Value;
                    }
                }

                _inspectionPlanVersion.Attributes = attributes.Where(a => a.Value.NotNullAny()).ToList();
                InspectionPlanVersionLogic.Update(_inspectionPlanVersion);
            }
            // Clipboard exports end here with a positive dialog result and do not run an exporter
            // in this class.
            if (_targetParameter.ExportHint == ExportHints.CopyToClipboard)
            {
                CloseResultDialog(true);
                return;
            }

            // User choices are saved before the export starts, so they persist even if the export
            // fails.
            SettingsManager.Settings.TransferDirectlyToExcel.Value = TransferDirectlyToExcel;
            SettingsManager.Settings.OpenExcelAfterExport.Value = ShowExcel;
            SettingsManager.Settings.RecentExcelExportTemplate.Value = SelectedExcelReport;
            // The template path is only set when a template is selected, since Path.Combine
            // throws on a null file name.
            if (SelectedExcelReport != null)
            {
                _targetParameter.TemplatePath = Path.Combine(SettingsManager.Settings.ExcelReportsPath, SelectedExcelReport);
            }


            // Disables the UI and starts the progress indicator; the matching finished event is
            // published when the background task completes.
            Enabled = false;
            PublishEvent(new ProgramProgressStartEvent("Progress_Export"));
            Task.Run(() =>
            {
                // Without a filter view model the export runs once with the parameter as prepared
                // above.
                if (UseFilterViewModel == null)
                {
                    ExportInternal(_targetParameter);
                }
                else
                {
                    // The filter view model calls back once per export filter, and each call
                    // overwrites the shared Path and Filter before exporting.
                    UseFilterViewModel.Export(_targetParameter.Path, (filename, filter) =>
                    {
                        _targetParameter.Filter = filter;
                        _targetParameter.Path = filename;
                        ExportInternal(_targetParameter);
                    });
                }

                PublishEvent(new ProgramProgressFinishedEvent(""));
            });
        }



        /// <summary>
        /// Runs on the background task, so closing the dialog is marshalled to the UI thread
        /// through the dispatcher. Errors are reported to the user instead of being thrown, and
        /// Enabled is restored in every case.
        /// </summary>
        private void ExportInternal(TargetParameter targetParameter)
        {
            try
            {                                
                // Uses the first exporter that accepts the format; if none does, First throws and
                // the general catch shows the exception.
                Exporters.First(e => e.CanExport(targetParameter.Format)).Export(_inspectionPlanVersion, targetParameter, false);

                // Excel is opened only for a file that was actually written and only when the data
                // was not transferred directly.
                if (IsExcelExport && ShowExcel && File.Exists(targetParameter.Path))
                {
                    if (!SettingsManager.Settings.UseExcelForTableExport || !TransferDirectlyToExcel)
                    {
                        Logger.Debug("Starting Excel for " + targetParameter.Path);
                        if (Process.Start(targetParameter.Path) == null)
                        {
                            Logger.Debug("Starting Excel process failed");
                        }
                    }
                }

                // close dialog
                Application.Current.Dispatcher.Invoke(() => CloseResultDialog(true));
            }
            catch (IOException ex) when ((ex.HResult & 0xFFFF) == 32)
            {
                // The low 16 bits of HResult equal 32, the Windows sharing-violation code, so the
                // file is locked by another process and a message naming the path is shown instead
                // of an exception dialog.
                DialogService.ShowConfirmation(
                    Localization.GetLocalizedStringFromResource("UIResources", "ErrorFileOverwriteContent", _targetParameter.Path),
                    Localization.GetLocalizedStringFromResource("UIResources", "ErrorExportFailedTitle"),
                    MessageBoxButtonEnum.Ok,
                    MessageBoxImage.Exclamation);
            }
            catch (Exception ex)
            {
                DialogService.ShowExceptionDialog(ex);
            }
            finally
            {
                Enabled = true;
            }
        }

        /// <summary>
        /// Looks up an edited attribute by exact key and returns an empty string when the key or
        /// its value is absent.
        /// </summary>
        private string GetAttribute(string name)
        {
            return Attributes.FirstOrDefault(a => name.Equals(a.Attribute.Key))?.Attribute?.Value ?? "";
        }

        #endregion
    }
}
