/*
 * Drives the page-selection dialog that imports a document through one of several injected import
 * filters. Initialize(filePath, ...) picks the first filter that accepts the file extension and
 * initializes it. It then builds one ImportPage per page, with its layers, and restores the last
 * raster-import settings. Previews are produced on a BackgroundWorker that consumes a
 * BlockingCollection filled from the UI thread by LoadPreviews, page invalidation and
 * high-resolution requests, and Uninitialize stops it with a null item. After the dialog closes,
 * GetResultFilePaths asks the same filter for one DXF or image descriptor per page chosen by the
 * user or by the import behaviour.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using Ninject;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.Settings;
using Telvatec.Syretia.Logic;
using Telvatec.Syretia.Logic.DataClasses;
using Telvatec.Syretia.Logic.LicenseChecker.Contract;
using Telvatec.Syretia.Ui.Interactivity.Contract;
using Telvatec.Syretia.Ui.ViewModels.BaseClasses;
using Telvatec.Syretia.Ui.SharedViewModels;

namespace Telvatec.Syretia.Ui.ViewModels
{
    public class PdfToDxfResultDialogViewModel : DialogViewModel
    {
        /// <summary>
        /// Set by Initialize and used by nearly every member for page counts, layers, previews and
        /// results, so most members need Initialize to have succeeded first.
        /// </summary>
        private IImportFilter _currentImportFilter;
        private ObservableCollection<ImportPage> _pages;
        /// <summary>
        /// Each tuple holds a font name, an index into the font type names used in the preview
        /// worker, and the replacement font text.
        /// </summary>
        private List<Tuple<string, int, string>> _missingFonts;
        /// <summary>
        /// Empty or "Ask" means the user's page selection decides what is imported; any other value
        /// is handed to the filter's IsPageSelectedBySpBehavior in GetResultFilePaths.
        /// </summary>
        private string _importBehavior;
        private string _fileName;

        public void Uninitialize()
        {
            // The null item makes the worker's consuming loop return; the null-conditional covers
            // the case where InitializeWrapper never created the queue.
            _previewLoadingTasks?.Add((Preview)null);
            _previewLoader = null;
            _currentImportFilter.Uninitialize();
            _currentImportFilter = null;
        }

        [Inject]
        public ILocalization Localization { get; set; }
        [Inject]
        public ILogging Logger { get; set; }
        [Inject]
        public IImportFilter[] ImportFilter { get; set; }
        [Inject]
        public ISettingsManager SettingsManager { get; set; }
        [Inject]
        public ILicenseChecker LicenseChecker { get; set; }
        [Inject]
        public IDialogService DialogService { get; set; }
        [Inject]
        public IViewModelFactory ViewModelFactory { get; set; }

        private BackgroundWorker _previewLoader;
        /// <summary>
        /// Shared between UI-thread producers (LoadPreviews, Invalidated handlers,
        /// RequestHRPreviewImage) and the single worker consumer.
        /// </summary>
        private BlockingCollection<Preview> _previewLoadingTasks;
        public bool AskUser
        {
            get
            {
                // With no behaviour set, the filter's own AskUser decides, and the result is false
                // when no filter is chosen; otherwise only "Ask" in any casing gives true, so
                // "ask" gives true and "All" gives false.
                if (_importBehavior.IsNullOrEmpty())
                {
                    return _currentImportFilter?.AskUser ?? false;
                }

                return _importBehavior.Equals("Ask", StringComparison.OrdinalIgnoreCase);
            }
        }
        public override string DialogTitle => GetTitle();

        public override void Initialize()
        {
            base.Initialize();
            Width = 1000;
            Height = 700;
        }

        public bool Initialize(string filePath, bool singleSelection = false, string importBehaviour = "")
        {
            // Releases a filter left over from an earlier Initialize on the same instance before
            // choosing a new one.
            _currentImportFilter?.Uninitialize();

            // Path.GetExtension keeps the leading dot, and the first filter in the injected array
            // that claims the extension wins.
            _currentImportFilter = ImportFilter.FirstOrDefault(f => f.ConvertsFileType(Path.GetExtension(filePath)));

            // Stored before the filter checks because InitializeWrapper reads it when it wires up
            // the page handlers.
            _singleSelection = singleSelection;

            if (_currentImportFilter == null)
            {
                Logger.Error("Invalid file type for import: " + Path.GetExtension(filePath));
                return false;
            }

            // Only null asks the filter for its default; the default argument "" keeps the
            // behaviour empty, so AskUser falls back to the filter.
            if (importBehaviour == null)
            {
                _importBehavior = _currentImportFilter.GetDefaultStartParameterImportBehaviour();
            }
            else
            {
                _importBehavior = importBehaviour;
            }

            // The callback shows a password dialog only when the filter calls it, and it returns
            // null unless the dialog result is true.
            if (!_currentImportFilter.Initialize(filePath, () =>
            {
                PasswordInputViewModel passwordInputViewModel = ViewModelFactory.CreatePasswordInputViewModel();
                passwordInputViewModel.FilePath = Path.GetFileName(filePath);
                return DialogService.ShowCustomDialog(passwordInputViewModel, null, null).DialogResult != true ? null : passwordInputViewModel.Password;
            }))
            {
                return false;
            }

            // Must follow filter initialization and the behaviour assignment, since it reads pages
            // and layers from the filter and checks AskUser to decide whether to start the preview
            // worker.
            InitializeWrapper(filePath);
            _fileName = filePath;
            ImportPdfAsRasterImage = SettingsManager.Settings.DefaultImportPdfAsRasterImage;
            SelectedColorDepth = SettingsManager.Settings.DefaultImportPdfAsRasterImageColorDepth;
            // The SelectedDPI setter also recomputes PixelWidth and PixelHeight from the size of
            // page 1.
            SelectedDPI = SettingsManager.Settings.DefaultImportPdfAsRasterImageDpi;
            return true;
        }

        #region Properties

        public ObservableCollection<ImportPage> Pages
        {
            get { return _pages; }
            set { SetProperty(ref _pages, value); }
        }

        /// <summary>
        /// Pages with a warning overlay never count as selected, even when their IsSelected flag is
        /// true.
        /// </summary>
        public List<ImportPage> SelectedPages => Pages?.Where(p => p.WarningOverlay.IsNullOrEmpty() && p.IsSelected).ToList();

        public int PageCount => _pages.Count;

        public bool ImportAllPages
        {
            get
            {
                // Pages with a warning are ignored: with three pages where page 2 has a warning
                // and pages 1 and 3 are selected, the result is true, and an empty collection also
                // gives true.
                return Pages?.All(p => !p.WarningOverlay.IsNullOrEmpty() || p.IsSelected) ?? false;
            }
            set
            {
                if (Pages == null) return;
                foreach (var p in Pages)
                {
                    // Pages with a warning are always deselected, and false deselects every page.
                    p.IsSelected = p.WarningOverlay.IsNullOrEmpty() && value;
                }
            }
        }

        public bool CanImportAllPages => Pages.All(p => string.IsNullOrEmpty(p.WarningOverlay));

        /// <summary>
        /// Each option key is localized from UIResources, and every read builds a new list.
        /// </summary>
        public ICollection<string> MultiPageImportOptions =>
            _currentImportFilter.MultiPageImportOptions.Select(o => Localization.GetLocalizedStringFromResource("UIResources", o)).ToList();

        public int SelectedMultiPageImportOption
        {
            // The index lives in the filter, so the view model keeps no copy of it.
            get => _currentImportFilter.SelectedMultiPageImportOptionIndex;
            set { _currentImportFilter.SelectedMultiPageImportOptionIndex = value; }
        }

        public bool PdfImportOptionsVisible => _currentImportFilter is PdfConverter;

        public bool MultiLayoutImportOptionsVisible => _currentImportFilter is MultiLayoutImport;

        public List<Tuple<string, int, string>> MissingFonts
        {
            get => _missingFonts;
            set { SetProperty(ref _missingFonts, value); }
        }

        public string MissingFontsText
        {
            get => _missingFontsText;
            set
            {
                SetProperty(ref _missingFontsText, value);
            }

        }

        public bool SuppressFontReplacementNotification
        {
            get { return SettingsManager.Settings.SuppressFontReplacementNotification.Value; }
            set
            {
                // Writes straight into the settings and raises a change only when the value really
                // differs.
                if (SettingsManager.Settings.SuppressFontReplacementNotification.Value == value)
                {
                    return;
                }
                SettingsManager.Settings.SuppressFontReplacementNotification.Value = value;
                OnPropertyChanged(nameof(SuppressFontReplacementNotification));
            }
        }

        public string PdfImportWarning
        {
            get
            {
                // Raster import always shows the raster warning; vector import shows a notice only
                // when the license lacks the pro option, and is empty otherwise.
                if (!ImportPdfAsRasterImage)
                {
                    if (!LicenseChecker.HasProOption)
                    {
                        return Localization.GetLocalizedStringFromResource("UIResources", "ICproIsNeededForPdfAutoStamping");
                    }
                    return string.Empty;
                }

                return Localization.GetLocalizedStringFromResource("UIResources", "RasterImportWarning");
            }
        }

        public string OkButtonText
        {
            get
            {
                // The counts match only when no page has a warning and all are selected, or when
                // Pages is null.
                bool selectionEqualsNumberOfPages = SelectedPages?.Count == Pages?.Count;
                if (selectionEqualsNumberOfPages)
                {
                    return Localization.GetLocalizedStringFromResource("UIResources", "SelectAllPages");
                }

                // For example, 3 selected pages out of 5 gives the "Importing" text filled with "3
                // " plus the localized "Pages" word, while one page uses that page's name.
                switch (SelectedPages?.Count)
                {
                    case 0:
                        return Localization.GetLocalizedStringFromResource("UIResources", "BtnOK");
                    case 1:
                        return Localization.GetLocalizedStringFromResource("UIResources", "Importing", SelectedPages?.SingleOrDefault()?.Name);
                    default:
                        string numberOfPages = Localization.GetLocalizedStringFromResource("UIResources", "Pages");
                        return Localization.GetLocalizedStringFromResource("UIResources", "Importing", $"{SelectedPages?.Count} {numberOfPages}");
                }
            }
        }

        /// <summary>
        /// A new array is built on each read, and its first value, 96, is the initial DPI.
        /// </summary>
        public static ICollection<int> DefaultDPIs { get { return new[] { 96, 150, 200, 300, 600 }; } }

        private int _selectedDpi = DefaultDPIs.First();

        private bool _importPdfAsRasterImage;
        public bool ImportPdfAsRasterImage
        {
            get { return _importPdfAsRasterImage; }
            set
            {
                if (SetProperty(ref _importPdfAsRasterImage, value))
                {
                    OnPropertyChanged(nameof(PdfImportWarning));
                }
            }
        }

        private void RecalcPixels()
        {
            if (_currentImportFilter == null) return;
            // Page 1's size stands for every page, so documents with mixed page sizes get the
            // pixel size of page 1.
            System.Drawing.SizeF pageSize = _currentImportFilter.GetPageSize(1);
            // Size divided by 25.4 and multiplied by DPI, rounded: 210 at 150 DPI gives 210 / 25.4
            // * 150 ≈ 1240.16, so 1240.
            PixelWidth = (int)Math.Round(pageSize.Width / 25.4 * SelectedDPI);
            PixelHeight = (int)Math.Round(pageSize.Height / 25.4 * SelectedDPI);
        }

        public int SelectedDPI
        {
            get { return _selectedDpi; }
            set
            {
                SetProperty(ref _selectedDpi, value);
                // Runs even when the value did not change, so PixelWidth and PixelHeight stay in
                // line with the current filter.
                RecalcPixels();
            }
        }

        private int _pixelWidth;
        public int PixelWidth
        {
            get { return _pixelWidth; }
            set { SetProperty(ref _pixelWidth, value); }
        }

        private int _pixelHeight;
        public int PixelHeight
        {
            get { return _pixelHeight; }
            set { SetProperty(ref _pixelHeight, value); }
        }

        public string[] ColorDepths
        {
            get
            {
                // The order must match SelectedColorDepth, which GetImageFilePath turns into a
                // ColorModeEnum by adding 1.
                return new[] { ColorDepthColor, ColorDepthColorMap, ColorDepthGrayScale, ColorDepthMono };
            }
        }

        public string ColorDepthColor => Localization?.GetLocalizedStringFromResource("UIResources", "ColorFilterEnum_Fullcolor");

        public string ColorDepthColorMap => Localization?.GetLocalizedStringFromResource("UIResources", "ColorFilterEnum_Colormap");

        public string ColorDepthGrayScale => Localization?.GetLocalizedStringFromResource("UIResources", "ColorFilterEnum_Grayscale");

        public string ColorDepthMono => Localization?.GetLocalizedStringFromResource("UIResources", "ColorFilterEnum_Mono");

        /// <summary>
        /// Raises no change notification; Initialize sets it from the settings and Create saves it
        /// back.
        /// </summary>
        public int SelectedColorDepth { get; set; }

        private bool _singleSelection;
        private string _missingFontsText;
        public bool SingleSelection => _singleSelection;

        #endregion

        #region Ui-Commands

        private ICommand _selectAllPagesCommand;
        public ICommand SelectAllPagesCommand
        {
            get
            {
                // Each command is created on first access and reused after that.
                return _selectAllPagesCommand ?? (_selectAllPagesCommand = new DirectCommand(_ => ImportAllPages = true));
            }
        }

        /// <summary>
        /// Command to clear the page selection or cancel the ViewModel.
        /// </summary>
        private ICommand _escapeCommand;
        public ICommand EscapeCommand
        {
            get
            {
                return _escapeCommand ?? (_escapeCommand = new DirectCommand(Escape));
            }
        }
        
        /// <summary>
        /// Command to Cancel the ViewModel.
        /// </summary>
        private ICommand _cancelCommand;
        public ICommand CancelCommand
        {
            get
            {
                return _cancelCommand ?? (_cancelCommand = new DirectCommand(Cancel));
            }
        }

        /// <summary>
        /// Command to Submit the ViewModel.
        /// </summary>
        private ICommand _okCommand;
        public ICommand OkCommand
        {
            get
            {
                // Page property changes raise a change for OkCommand, so bindings read it again
                // and recheck CanExecuteCreate.
                return _okCommand ?? (_okCommand = new DirectCommand(Create, CanExecuteCreate));
            }
        }

        private bool CanExecuteCreate(object _)
        {
            // Enabled only when at least one page without a warning is selected.
            return SelectedPages.NotNullAny();
        }

        #endregion

        #region Ui-Actions

        private void Escape(object obj)
        {
            //Clear selection, if there are any Pages is selected, otherwise cancel the ViewModel.
            if (SelectedPages.Any())
            {
                // This clears every page, including pages with a warning, so a second Escape with
                // nothing selected closes the dialog.
                foreach (ImportPage importPage in Pages)
                {
                    importPage.IsSelected = false;
                }
            }
            else
            {
                Cancel(null);
            }
        }

        private void Cancel(object obj)
        {
            CloseResultDialog(false);
        }

        private DocumentVersionDescriptor GetFilePath(int pageNr)
        {
            Logger.Trace("GetFilePath");

            // Page numbers are 1-based, so 0 or a number above the page count gives null.
            if (pageNr < 1 || pageNr > Pages.Count)
            {
                return null;
            }

            // A raster image is produced only when the filter is a PdfConverter and raster import
            // is switched on; every other case goes through GetDxf.
            if ((_currentImportFilter is PdfConverter) && ImportPdfAsRasterImage)
            {
                return GetImageFilePath(pageNr);
            }

            return GetDxfFilePath(pageNr);
        }

        public DocumentVersionDescriptor GetImageFilePath(int pageNr)
        {
            PdfConverter converter = _currentImportFilter as PdfConverter;
            if (converter == null) return null;

            // Index 0, full colour, becomes enum value 1, and index 3, mono, becomes 4.
            ColorModeEnum colorMode = (ColorModeEnum)(SelectedColorDepth + 1);
            ImportPage page = Pages[pageNr - 1];
            // Null means all layers; unlike GetDxfFilePath, this passes the layers' Name rather
            // than DecodedName.
            List<string> enabledLayers = page.AllLayers ? null : 
                page.Layers.Where(l => l.IsSelected).Select(l => l.Name).ToList();

            return converter.GetImage(pageNr, enabledLayers, SelectedDPI, colorMode, page.PageRotation);
        }

        public DocumentVersionDescriptor GetDxfFilePath(int pageNr)
        {
            Logger.Trace("GetDxfFilePath");
            if (pageNr < 1 || pageNr > Pages.Count)
            {
                return null;
            }

            // Get all selected layers. If the layer is not unselected, pass null and save the rest conversion (and the risk of possible errors which could cancel the save process
            ImportPage page = Pages[pageNr - 1];
            List<string> enabledLayers = page
                .Layers.Where(l => l.IsSelected)
                .Select(l => l.DecodedName).ToList();

            // For example, 4 of 4 layers selected passes null, 3 of 4 passes those three decoded
            // names, and a page with no layers also passes null.
            if (enabledLayers.Count == page.Layers.Count)
            {
                enabledLayers = null;
            }

            return _currentImportFilter.GetDxf(pageNr, enabledLayers, page.PageRotation);

        }

        private void InitializeWrapper(string pdfFilePath)
        {
            Logger.Trace("InitializeWrapper");

            // Replaces Pages and the preview queue on each call, so the worker from an earlier
            // call keeps reading the old queue.
            int pageCount = _currentImportFilter.GetPageCount();

            #region Initialize local collections

            Pages = new ObservableCollection<ImportPage>();
            _previewLoadingTasks = new BlockingCollection<Preview>();

            #endregion

            for (int i = 1; i <= pageCount; i++)
            {
                var page = new ImportPage
                {
                    Number = i,
                    IsSelected = _currentImportFilter.IsPageSelectedByDefault(i),
                    Name = _currentImportFilter.GetPageName(i),
                    LayerSelectionVisible = _currentImportFilter.LayerSelectionSupported
                        ? Visibility.Visible
                        : Visibility.Collapsed,
                    WarningOverlay = _currentImportFilter.GetWarning(i)
                };

                // Every layer starts out selected, so a page starts with all its layers enabled.
                foreach (var sourceLayer in _currentImportFilter.GetLayers(i))
                {
                    var layer = new Layer
                    {
                        Name = sourceLayer,
                        IsSelected = true
                    };
                    page.Layers.Add(layer);
                }

                #region Register events

                // Any page property change re-notifies these derived properties, so the select-all
                // state, the OK button and the selection stay current.
                page.PropertyChanged += (sender, e) => { OnPropertyChanged(nameof(ImportAllPages)); };
                page.PropertyChanged += (sender, e) => { OnPropertyChanged(nameof(OkCommand)); };
                page.PropertyChanged += (sender, e) => { OnPropertyChanged(nameof(OkButtonText)); };
                page.PropertyChanged += (sender, e) => { OnPropertyChanged(nameof(SelectedPages)); };
                if (_singleSelection)
                {
                    // Selecting a page deselects the others; their own handlers then run but
                    // return at once because those pages are no longer selected.
                    page.PropertyChanged += (sender, e) =>
                    {
                        if (!page.IsSelected) return;
                        foreach (ImportPage otherPage in Pages.Where(p => p != page))
                        {
                            otherPage.IsSelected = false;
                        }
                    };
                }
                // A page invalidation puts its existing previews back in the queue so the worker
                // renders them again with the page's current layers and rotation.
                page.Invalidated += (sender, e) =>
                {
                    if (sender is ImportPage p)
                    {
                        this._previewLoadingTasks.Add(p.Preview);
                        if (p.PreviewHighResolution != null)
                        {
                            _previewLoadingTasks.Add(p.PreviewHighResolution);
                        }
                    }
                };

                #endregion

                Pages.Add(page);
            }


            // Load all previews if UserDialog wanted
            if (AskUser)
            {
                // The worker exists only when AskUser is true; otherwise previews queued by
                // LoadPreviews are never rendered.
                _previewLoader = new BackgroundWorker();
                _previewLoader.DoWork += (sender, args) =>
                {
                    try
                    {
                        // this will take as long as the costumer likes to wait.
                        foreach (var p in _previewLoadingTasks.GetConsumingEnumerable())
                        {
                            if (p == null) return; // we exit here, because the thread needs to end
                            try
                            {
                                // The layer selection is read on the worker thread when each
                                // preview is rendered, not when it is queued.
                                var enabledLayers = p.Page.AllLayers ? null
                                    : p.Page.Layers.Where(l => l.IsSelected).Select(l => l.Name).ToList();
                                // The Image setter posts the assignment to the UI dispatcher, so
                                // setting it here on the worker thread is allowed.
                                p.Image = _currentImportFilter.GetPreview(p.Page.Number, enabledLayers, p.Size, p.Page.PageRotation);

                                if (_currentImportFilter is MultiLayoutImport multiLayoutImporter)
                                {
                                    // Rebuilt after every rendered preview; Distinct removes
                                    // repeated tuples because Tuple compares by value.
                                    MissingFonts = multiLayoutImporter.MissingFonts.Distinct().ToList();

                                    var fontTypes = new[] { "Unknown", "SHX font", "TrueType font", "Shape file", "BigFont file", "MicroStation Resource file" };

                                    StringBuilder sb = new StringBuilder();

                                    foreach (var f in MissingFonts)
                                    {
                                        // Item2 picks the type name, and values past the end fall
                                        // back to "Unknown": 1 gives "SHX font" and 9 gives
                                        // "Unknown".
                                        string fontTypeName = f.Item2 < fontTypes.Length ? fontTypes[f.Item2] : fontTypes[0];
                                        string replacementFont = f.Item3;

                                        // Each font gives one line, such as "• A (SHX font) → B".
                                        sb.AppendLine($"• {f.Item1} ({fontTypeName}) → {replacementFont}");
                                    }

                                    // now set the full text to bind in the UI
                                    MissingFontsText = sb.ToString();
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                };
                _previewLoader.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Needs InitializeWrapper to have run; each page gets a new Preview that starts in the
        /// loading state, and each one is queued for the worker.
        /// </summary>
        public void LoadPreviews(double width, double height)
        {
            foreach (ImportPage p in Pages)
            {
                p.Preview = new Preview
                {
                    Page = p,
                    Size = new Size(width, height)
                };
                _previewLoadingTasks.Add(p.Preview);
            }
        }

        private void Create(object obj)
        {
            Logger.Trace("Create");

            // Saves the current raster choices as defaults, which the next Initialize reads back.
            SettingsManager.Settings.DefaultImportPdfAsRasterImage.Value = ImportPdfAsRasterImage;
            SettingsManager.Settings.DefaultImportPdfAsRasterImageColorDepth.Value = SelectedColorDepth;
            SettingsManager.Settings.DefaultImportPdfAsRasterImageDpi.Value = SelectedDPI;

            CloseResultDialog(true);
        }
        #endregion

        #region Private Methods

        private string GetTitle()
        {
            string importDocument = Localization.GetLocalizedStringFromResource("UIResources", "ImportDocument");
            string fileName = Path.GetFileName(_fileName);
            return $"{importDocument} - {fileName}";
        }
        #endregion

        public ICollection<DocumentVersionDescriptor> GetResultFilePaths()
        {
            List<DocumentVersionDescriptor> filePaths = new List<DocumentVersionDescriptor>();
            for (int i = 1; i <= PageCount; i++)
            {
                // A concrete behaviour other than "Ask" lets the filter choose pages and ignores
                // the user's selection.
                if (!_importBehavior.IsNullOrEmpty() && !string.Equals(_importBehavior, "Ask", StringComparison.OrdinalIgnoreCase))
                {
                    if(!_currentImportFilter.IsPageSelectedBySpBehavior(i, _importBehavior))
                    {
                        continue;
                    }
                }
                else
                {
                    // Unlike SelectedPages, this check does not look at WarningOverlay, only at
                    // IsSelected.
                    if (Pages?[i-1].IsSelected == false)
                    {
                        continue;
                    }
                }

                // Pages for which no descriptor can be made (null) are left out, so the result can
                // hold fewer items than pages selected.
                DocumentVersionDescriptor path = GetFilePath(i);
                if (path != null)
                {
                    filePaths.Add(path);
                }
            }

            return filePaths;
        }

        public void RequestHRPreviewImage(ImportPage page)
        {
            // A high-resolution preview needs an existing normal preview and is requested at most
            // once per page.
            if (page?.Preview == null || page.PreviewHighResolution != null)
            {
                return;
            }

            page.PreviewHighResolution = new Preview()
            {
                Page = page,
                Size = new Size(page.Preview.Size.Width * 5, page.Preview.Size.Height * 5)
            };

            _previewLoadingTasks.Add(page.PreviewHighResolution);
        }
    }
}
