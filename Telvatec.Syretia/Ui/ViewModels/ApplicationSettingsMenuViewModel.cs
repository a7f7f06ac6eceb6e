/*
 * Backs the application settings dialog, with a load, edit and save cycle across several tabs.
 * Initialize reads the injected services, then copies each stored setting from SettingsManager
 * into private fields or bindable properties. The user edits those values through properties and
 * commands, and SaveSettings writes them back and persists them with one SettingsManager.Save
 * call. Three injected child view models (import, admin, annotations) handle their own tabs; their
 * ValidationChanged events feed this dialog's validation, and their SaveSettings methods run
 * inside this dialog's save. Several setters change each other: format, bit depth, supersampling
 * factor and palette, so the order of assignments in the loading methods matters.
 */
using Telvatec.Syretia.Cad.Contract;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataClasses;
using Telvatec.Syretia.CrossCutting.DataClasses.Settings;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.CrossCutting.Settings;
using Telvatec.Syretia.Infrastructure;
using Telvatec.Syretia.Logic;
using Telvatec.Syretia.Logic.CadCommands.Contract;
using Telvatec.Syretia.Logic.Events;
using Telvatec.Syretia.Logic.Exporter.Contract;
using Telvatec.Syretia.Logic.LicenseChecker.Contract;
using Telvatec.Syretia.Ui.Interactivity.Contract;
using Telvatec.Syretia.Ui.SharedViewModels;
using Telvatec.Syretia.Ui.ViewModels.ApplicationSettings;
using Telvatec.Syretia.Ui.ViewModels.BaseClasses;
using Telvatec.Syretia.Ui.ViewModels.Validators;
using Ninject;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Telvatec.Syretia.Ui.ViewModels
{
    /// <summary>
    /// Raises ResultDialogClosedEvent to report how the dialog ended. Validation comes from
    /// ValidationViewModelBase, and its HasErrors flag gates the OK and Apply commands.
    /// </summary>
    public class ApplicationSettingsMenuViewModel : ValidationViewModelBase, IResultDialog
    {
        #region Private Member

        /// <summary>
        /// Static, so it is shared by every instance of this dialog. CreateList writes it and
        /// CreateDictionary reads it, and a CreateList call from any instance replaces the value
        /// for all of them.
        /// </summary>
        private static string? _languageCode;

        /// <summary>
        /// Reloaded on every CreateList call. CreateDictionary uses it to map localized class names
        /// back to friendly names.
        /// </summary>
        private ICollection<CharacteristicClass> _classes;
        /// <summary>
        /// Sorted localized class names, plus any unknown mapping keys that CreateList appends.
        /// Every title pattern row holds this same list instance as its Classes.
        /// </summary>
        private List<string> _localizedClasses;

        /// <summary>
        /// Stays null until Initialize creates it. ValidateAllProperties uses the null-forgiving
        /// operator on it, so validation before Initialize throws.
        /// </summary>
        private ApplicationSettingMenuValidator? _applicationSettingMenuValidator;

        private int _selectedTabIndex;
        private bool _monochromeModeEnabled;

        private bool _allowDuplicateInspectionPlanVersions;
        private bool _allowTestPlanVersionsNumberChange;
        private bool _allowCompareWithNewerVersions;
        private bool _autosaveEnabled;
        /// <summary>
        /// Initialize writes this field directly, which skips the clamping in the AutosaveInterval
        /// setter. A stored 0 therefore stays 0 until the user edits the value.
        /// </summary>
        private int _autosaveInterval;

        private Color _cadViewBackgroundColor;

        /// <summary>
        /// Holds the LCID chosen in the dialog. SaveGeneralSettings compares it with the current
        /// culture and switches culture only when they differ.
        /// </summary>
        private int _selectedCultureId;
        private string? _defaultProjectFolder;
        private string? _defaultTemplateFolder;
        /// <summary>
        /// The host and port are edited separately as text. SaveGeneralSettings joins them into the
        /// URL that it stores.
        /// </summary>
        private string _licenseServerHost;
        private string _licenseServerPort;

        private bool _showActiveUserSessions;

        private bool _allowMultipleCharacteristicTags;
        private bool _deleteConfirmation;

        private bool _angleDimensions;
        private CreateCharacteristicOptionEnum _attributiveCharacteristic;
        private CreateCharacteristicOptionEnum _variableCharacteristic;
        private CreateCharacteristicOptionEnum _auxiliaryDimension;
        private bool _auxiliaryDimensionUseTolerance;
        private bool _chamferEdges;
        private bool _chamferEdgesSetMissingNull;
        private bool _characteristicVarSetMissingNull;
        private bool _chamferVariable;
        private CreateCharacteristicOptionEnum _dimensionNominalValueNull;
        private CreateCharacteristicOptionEnum _dimensionWithoutTolerance;
        private bool _gdtNullTolerance;
        private SetValueOptionEnum _gDTolerancing;
        private CreateCharacteristicOptionEnum _infotextCharacteristic;
        private MinMaxOptionEnum _minMax;
        private bool _minMaxNullTolerance;
        private bool _multiCharacteristicSplitt;
        private bool _radiusEnable;
        private SetValueOptionEnum _roughness;
        /// <summary>
        /// Add and delete commands edit this collection in place. SaveCharacteristicSettings
        /// removes any entry with an empty key or value before it stores the collection.
        /// </summary>
        private ObservableCollection<RoughnessDictionary> _roughnessDictionary;
        private bool _roughnessNullTolerance;
        private CreateCharacteristicOptionEnum _theoreticDimension;
        private CreateCharacteristicOptionEnum _controlDimension;
        private CreateCharacteristicOptionEnum _roughDimension;
        private bool _theoreticDimensionUseTolerance;
        private bool _roughDimensionUseTolerance;
        /// <summary>
        /// The title patterns for variable and attributive characteristics. Each one is saved as
        /// the Pattern string of its view model.
        /// </summary>
        private TitlePatternViewModel _titlePatternVariable;
        private TitlePatternViewModel _titlePatternAttributive;
        /// <summary>
        /// One row for each class-specific title pattern, built by CreateList and turned back into
        /// a map by CreateDictionary at save.
        /// </summary>
        private List<TitlePatternViewModel> _titlePatterns;
        private bool _useRoundnesToleranceOrLenghtTolerance;
        private uint _significantDigitsDefault;
        private uint _significantDigitsOne;
        private uint _widthDrawing;
        private uint _heightDrawing;
        private bool _exportDrawingOnSaveUi;
        /// <summary>
        /// These two flags mirror the drawing TargetParameter.Mode string. They are read from that
        /// string at load and written back to it in SaveExportSettings.
        /// </summary>
        private bool _drawingOption;
        private bool _drawingWithoutOption;
        private bool _csvExportHeaderRow;
        private bool _dfdFileAdvancedFormat;
        /// <summary>
        /// The bit depth is held as text, such as "8" or "24", because it binds to a string list.
        /// SaveExportSettings turns it back into a number with uint.Parse.
        /// </summary>
        private string _selectedBitDrawing;
        private List<string> _graphicsFormatDrawing;
        private string _selectedGraphicsFormatDrawing;
        private List<string> _bitsDrawing;
        private uint _widthStamps;
        private uint _heightStamps;
        private bool _exportStampsOnSaveUi;
        private string _selectedBitStamps;
        private List<string> _graphicsFormatStamps;
        private string _selectedGraphicsFormatStamps;
        private List<string> _bitsStamps;
        private bool _useExcelForTableExport;
        private bool _transferDirectlyToExcel;
        private bool _openExcelAfterExport;
        private string _stampExportFilenamePattern;
        private string _excelReportsPath;
        private ICommand _browseExcelReportsPathCommand;
        private ICommand _defaultExcelReportsPathCommand;
        private int _startValue;
        private NumberOptionEnum _mergedCharacteristicNumber;
        private bool _automaticTransfer;
        /// <summary>
        /// A level of 0 means multisampling is off. MultisamplingEnabled works from this value.
        /// </summary>
        private int _multisamplingLevel;
        private bool _useMipmappingForPaletteImages;
        /// <summary>
        /// Holds a RasterImageRescaleEnum member name, taken from Item1 of SupersamplingAlgorithms.
        /// At save it is parsed with Enum.Parse, so it must be an exact member name.
        /// </summary>
        private string _selectedSsAlgorithm;
        private string _selectedSsAlgorithmStamps;
        private double _supersamplingFactor;
        private double _supersamplingFactorStamps;
        /// <summary>
        /// A value of 0 means the minimum-decimal-places option is off. Through the property, any
        /// other value is at least 1.
        /// </summary>
        private int _characteristicCreateWithMinimumDecimalPlaces;
        private bool _characteristicCreateAnglesDecimal;

        /// <summary>
        /// A value of 0 means no minimum number of digits. UseMinimumStampNumberDigits is derived
        /// from this value.
        /// </summary>
        private int _minimumStampNumberDigits;

        private bool _projectBackupEnabled;
        private int _projectBackupInterval;
        private int _projectBackupCount;

        /// <summary>
        /// The two compare colours and the palette selection together make up what the ColorPalette
        /// getter returns.
        /// </summary>
        private Color _compareColorAdd;
        private Color _compareColorRemove;
        private PaletteSelection _paletteSelection;

        private RenderTypeEnum _renderType;
        /// <summary>
        /// Holds the stored adapter number. The UI works with SelectedGraphicsAdapter, which is
        /// this value shifted by one.
        /// </summary>
        private int _graphicsAdapter;

        /// <summary>
        /// Starts as default! and is set from the stored image options in
        /// SettingsExportConstructor.
        /// </summary>
        private RasterExportMode _selectedDrawingExportMode = default!;
        private RasterExportMode _selectedStampsExportMode = default!;

        #endregion Private Member

        #region Constructor

        /// <summary>
        /// Goes through public setters, so change notifications fire. StartValue and IncrementStep
        /// also revalidate the whole dialog. The ColorPalette setter then fills the palette fields.
        /// </summary>
        private void SettingsStampConstructor()
        {
            // The stored settings are cast directly, so a stored value of the wrong type throws
            // here during Initialize.
            StartValue = (int)SettingsManager.Settings.DefaultStampStartValue;
            // IncrementStep uses SetPropertyAndValidateAllProperties, just as StartValue does.
            IncrementStep = (int)SettingsManager.Settings.DefaultStampIncrementSetting;
            MinimumStampNumberDigits = (int)SettingsManager.Settings.MinimumStampNumberDigits;
            MergedCharacteristicNumber = (NumberOptionEnum)SettingsManager.Settings.MergedCharacteristicNumber;
            AutomaticTransfer = (bool)SettingsManager.Settings.AutomaticTransfer;
            // Loading the palette sets ColorPaletteSelection and both compare colours through the
            // setter.
            ColorPalette = (Color[])SettingsManager.Settings.RedGreenColorPalette;
            // CompareVisualization is a plain auto property, so this assignment raises no
            // notification.
            CompareVisualization = (RedGreenVisualization)SettingsManager.Settings.RedGreenVisualization;
        }

        /// <summary>
        /// Loads drawing and stamp raster export options, CSV and DFD flags, and the report path.
        /// Some values go straight into fields with no notification, while others go through
        /// setters that change related values.
        /// </summary>
        private void SettingsExportConstructor()
        {
            // A direct field write. No change notification is raised during loading.
            _csvExportHeaderRow = (bool)SettingsManager.Settings.CsvExportHeaderRow;
            _dfdFileAdvancedFormat = (bool)SettingsManager.Settings.DfdFileAdvancedFormat;

            // Builds (enum name, localized label) pairs. Item1 is the value that is stored and
            // parsed; Item2 is the display text. The swap on the next line swaps the third and
            // fourth entries only, so index 0 is unchanged. It needs at least four enum names, or
            // the indexing throws.
            List<Tuple<string, string>> ssAlgorithms = Enum.GetNames(typeof(RasterImageRescaleEnum))
                .Select(o => new Tuple<string, string>(o, Localization.GetLocalizedStringFromResource("SettingsMenu", o))).ToList();
            (ssAlgorithms[2], ssAlgorithms[3]) = (ssAlgorithms[3], ssAlgorithms[2]);

            // Must be assigned before the formats, bit depths and factors below. Their setters
            // read this list, and SelectedBitDrawing calls First() on it.
            SupersamplingAlgorithms = ssAlgorithms;

            TargetParameter targetParameterDraw = (TargetParameter)SettingsManager.Settings.GraphicsExportDrawing;
            // Width and height go straight into fields, so no notification is raised for them
            // during loading.
            _widthDrawing = targetParameterDraw.ImageOptions.Width;
            _heightDrawing = targetParameterDraw.ImageOptions.Height;
            // Setting the format first rebuilds BitsDrawing, and a GIF format forces 8 bits. The
            // stored bit value is applied after that, so it is what the field holds once loading
            // finishes.
            SelectedGraphicsFormatDrawing = targetParameterDraw.Format;
            // The algorithm is loaded before the bit depth and the factor. Both of those setters
            // can overwrite it: bits other than "24" or a factor of 1.0 reset it to the first list
            // entry.
            SelectedSSAlgorithm = targetParameterDraw.ImageOptions.SupersamplingAlgorithm.ToString();
            // The stored uint is turned into text, for example 24 becomes "24". That text then
            // decides whether the setter resets the algorithm that was just loaded.
            SelectedBitDrawing = targetParameterDraw.ImageOptions.Bit.ToString();
            // Assigned after the bit depth. If the stored factor is exactly 1.0, this overwrites
            // the algorithm again with the first list entry.
            SupersamplingFactor = targetParameterDraw.ImageOptions.SupersamplingFactor;
            // Raster mode from the image options. This is separate from the Mode string that the
            // two flags below are read from.
            SelectedDrawingExportMode = targetParameterDraw.ImageOptions.Mode;
            // Mode is matched case-insensitively. A mode that matches neither string leaves both
            // options false.
            if ("Drawing".Equals(targetParameterDraw.Mode, StringComparison.OrdinalIgnoreCase))
            {
                _drawingOption = true;
            }
            if ("DrawingWithoutStamps".Equals(targetParameterDraw.Mode, StringComparison.OrdinalIgnoreCase))
            {
                _drawingWithoutOption = true;
            }
            // The stamps go through the same order as the drawing: format, then algorithm, then
            // bits, then factor. The Mode string of the stamp parameter is not read here.
            TargetParameter targetParameterStamps = (TargetParameter)SettingsManager.Settings.GraphicsExportStamps;
            _widthStamps = targetParameterStamps.ImageOptions.Width;
            _heightStamps = targetParameterStamps.ImageOptions.Height;
            SelectedGraphicsFormatStamps = targetParameterStamps.Format;
            SelectedSSAlgorithmStamps = targetParameterStamps.ImageOptions.SupersamplingAlgorithm.ToString();
            SelectedBitStamps = targetParameterStamps.ImageOptions.Bit.ToString();
            SupersamplingFactorStamps = targetParameterStamps.ImageOptions.SupersamplingFactor;
            SelectedStampsExportMode = targetParameterStamps.ImageOptions.Mode;
            // Both on-save flags go through their setters, and each setter raises a notification
            // only when the value changes.
            ExportDrawingOnSave = (bool)SettingsManager.Settings.ExportDrawingOnSave;
            ExportStampsOnSave = (bool)SettingsManager.Settings.ExportStampsOnSave;
            // The setter compares with string.Equals and notifies only when the path changes.
            ExcelReportsPath = (string)SettingsManager.Settings.ExcelReportsPath;
            _useExcelForTableExport = (bool)SettingsManager.Settings.UseExcelForTableExport;
            _transferDirectlyToExcel = (bool)SettingsManager.Settings.TransferDirectlyToExcel;
            _openExcelAfterExport = (bool)SettingsManager.Settings.OpenExcelAfterExport;
            // The format lists are assigned after the selected formats above, so they are
            // populated only after the bit lists have already been rebuilt.
            GraphicsFormatDrawing = new List<string> { "Jpg", "Png", "Bmp", "Tif", "Gif" };
            GraphicsFormatStamps = new List<string> { "Jpg", "Png", "Bmp", "Tif", "Gif" };
            // Loaded last in this method, through SetProperty.
            StampExportFilenamePattern = (string)SettingsManager.Settings.StampExportFilenamePattern;
        }

        /// <summary>
        /// Loads the characteristic-creation options. Apart from the title pattern rows, every
        /// value goes straight into a field, so no property notifications or validation happen
        /// here.
        /// </summary>
        private void SettingsCharacteristicConstructor()
        {
            // Each pattern string from the settings is wrapped in a view model made by the
            // injected factory.
            _titlePatternVariable = ViewModelFactory.CreateTitlePatternViewModel((string)SettingsManager.Settings.TitlePattern);
            _titlePatternAttributive = ViewModelFactory.CreateTitlePatternViewModel((string)SettingsManager.Settings.TitlePatternAttributive);
            // CreateList also fills _classes and _localizedClasses. CreateTitleMapping and
            // CreateDictionary rely on those lists later.
            _titlePatterns = CreateList(SettingsManager.Settings.TitlePatternMappings.Value, Localization.CurrentCulture.TwoLetterISOLanguageName);

            _chamferVariable = (bool)SettingsManager.Settings.CharacteristicChamferVariable;
            _chamferEdges = (bool)SettingsManager.Settings.CharacteristicChamferEdges;
            _chamferEdgesSetMissingNull = (bool)SettingsManager.Settings.CharacteristicChamferEdgesSetMissingNull;
            _characteristicVarSetMissingNull = (bool)SettingsManager.Settings.CharacteristicVarSetMissingNull;
            _multiCharacteristicSplitt = (bool)SettingsManager.Settings.MultiCharacteristicSplitt;
            _radiusEnable = (bool)SettingsManager.Settings.CharacteristicRadiusEnable;
            _useRoundnesToleranceOrLenghtTolerance = (bool)SettingsManager.Settings.CharacteristicUseRoundnessOrLengthToleranceForRadius;

            _angleDimensions = (bool)SettingsManager.Settings.CharacteristicAngleDimensions;
            _gdtNullTolerance = (bool)SettingsManager.Settings.CharacteristictGdtNullTolerance;
            _roughnessNullTolerance = (bool)SettingsManager.Settings.CharacteristicRoughnessNullTolerance;
            _theoreticDimensionUseTolerance = (bool)SettingsManager.Settings.CharacteristicTheoreticDimensionUseTolerace;
            _roughDimensionUseTolerance = (bool)SettingsManager.Settings.CharacteristicRoughDimensionUseTolerance;
            _auxiliaryDimensionUseTolerance = (bool)SettingsManager.Settings.CharacteristicAuxiliaryDimensionUseTolerance;

            _allowMultipleCharacteristicTags = (bool)SettingsManager.Settings.AllowMultipleCharacteristicTags;
            _deleteConfirmation = (bool)SettingsManager.Settings.ConfirmCharacteristicDelete;

            _auxiliaryDimension = (CreateCharacteristicOptionEnum)SettingsManager.Settings.CharacteristicAuxiliaryDimension;
            _attributiveCharacteristic = (CreateCharacteristicOptionEnum)SettingsManager.Settings.CharacteristicAttributiveCharacteristic;
            _variableCharacteristic = (CreateCharacteristicOptionEnum)SettingsManager.Settings.CharacteristicVariableCharacteristic;
            _infotextCharacteristic = (CreateCharacteristicOptionEnum)SettingsManager.Settings.CharacteristicInfotextCharacteristic;
            _dimensionNominalValueNull = (CreateCharacteristicOptionEnum)SettingsManager.Settings.CharacteristicDimensionNominalValueNull;
            _dimensionWithoutTolerance = (CreateCharacteristicOptionEnum)SettingsManager.Settings.CharacteristicDimensionWithoutTolerance;
            _theoreticDimension = (CreateCharacteristicOptionEnum)SettingsManager.Settings.CharacteristicTheoreticDimension;
            _roughDimension = (CreateCharacteristicOptionEnum)SettingsManager.Settings.CharacteristicRoughDimension;
            _controlDimension = (CreateCharacteristicOptionEnum)SettingsManager.Settings.CharacteristicControlDimension;
            _minMax = (MinMaxOptionEnum)SettingsManager.Settings.CharacteristicMinMax;
            _minMaxNullTolerance = (bool)SettingsManager.Settings.CharacteristicMinMaxNullTolerance;
            _roughness = (SetValueOptionEnum)SettingsManager.Settings.CharacteristicRoughness;
            _gDTolerancing = (SetValueOptionEnum)SettingsManager.Settings.CharacteristicGeometricDimensioningTolerancing;

            // Builds new RoughnessDictionary objects from each stored key and value. Editing or
            // removing rows in the dialog therefore does not change the stored entries before a
            // save.
            _roughnessDictionary = new ObservableCollection<RoughnessDictionary>(SettingsManager.Settings.RoughnessDictionary.Value
                .Select(m => new RoughnessDictionary(m.Key, m.Value)));

            // The stored value is taken as it is, so a stored 0 shows the option as turned off in
            // CharacteristicIsCreatedWithMinimumDecimalPlaces.
            _characteristicCreateWithMinimumDecimalPlaces = (int)SettingsManager.Settings.CharacteristicCreateWithMinimumDecimalPlaces;
            _characteristicCreateAnglesDecimal = (bool)SettingsManager.Settings.CharacteristicCreateAnglesDecimal;
        }

        #endregion Constructor

        #region Public Methods

        /// <summary>
        /// Builds one row per stored mapping entry. Each key is a class friendly name, translated
        /// to the localized class name; a key with no matching class is shown raw. This also
        /// reloads _classes and _localizedClasses, which CreateDictionary and CreateTitleMapping
        /// depend on.
        /// </summary>
        public List<TitlePatternViewModel> CreateList(Dictionary<string, string> mapping, string languageCode)
        {
            // Classes are fetched again through the IoC kernel on every call. Each save therefore
            // reloads them when SaveCharacteristicSettings rebuilds the rows.
            _classes = IocKernel.Get<MasterData>().LoadCharacteristicClasses();
            // OrderBy with the default string comparer sorts by the current culture. Changing the
            // culture at save can therefore change the order.
            _localizedClasses = _classes.Select(c =>
            {
                // Uses the overload with no arguments. CreateDictionary uses the overload that
                // takes the recorded _languageCode.
                LocalizedCharacteristicClass localizedProperties = c.GetLocalizedProperties();
                // Records the language code of the last class processed. CreateDictionary later
                // uses it to look up names, so it stays null if no classes load.
                _languageCode = localizedProperties.LanguageCode;
                return localizedProperties.Name;
            }).OrderBy(s => s).ToList();

            // Produces one view model for each dictionary entry, in the order the dictionary
            // enumerates them.
            return mapping.Select(pair =>
            {
                // The pattern comes from the mapping value. The class shown comes from the key,
                // resolved on the next line.
                TitlePatternViewModel viewModel = ViewModelFactory.CreateTitlePatternViewModel(pair.Value);
                // Friendly-name matching uses string.Equals, which is case-sensitive.
                viewModel.Class = _classes.FirstOrDefault(cl => cl.FriendlyName.Equals(pair.Key))?.GetLocalizedProperties().Name ?? pair.Key;

                // Every row shares the same list instance. Adding an unknown class name here makes
                // that name visible in every row's choices.
                viewModel.Classes = _localizedClasses;
                // List.Contains compares strings case-sensitively. A raw key that differs from a
                // localized name only in case is therefore appended as a separate choice.
                if (!viewModel.Classes.Contains(viewModel.Class))
                {
                    viewModel.Classes.Add(viewModel.Class);
                }

                // Each row now holds its class, its pattern and the shared class list.
                return viewModel;
            }).ToList();
        }

        /// <summary>
        /// Turns the rows back into a friendly-name-to-pattern map. When several rows share a
        /// class, the last one wins, so the grouping prevents a duplicate-key exception. A class
        /// name that matches no class case-insensitively is stored as typed.
        /// </summary>
        public Dictionary<string, string> CreateDictionary(List<TitlePatternViewModel> viewModels)
        {
            // GroupBy compares class names case-sensitively. For example, rows A:"x", B:"y", A:"z"
            // become a map with A:"z" and B:"y". A row whose Class is null gives a null key, and
            // ToDictionary throws on a null key.
            return viewModels.GroupBy(v => v.Class).Select(g => g.Last()).ToDictionary(vm =>
            {
                // Matching here is case-insensitive, while the grouping above is case-sensitive.
                // So "Foo" and "foo" form two groups but can resolve to the same class.
                CharacteristicClass characteristicClass =
                    _classes.FirstOrDefault(cl => cl.GetLocalizedProperties(_languageCode!).Name.Equals(vm.Class, StringComparison.OrdinalIgnoreCase))!;
                // Two different localized names can still resolve to the same friendly name, and
                // in that case ToDictionary throws.
                return characteristicClass?.FriendlyName ?? vm.Class;
            }, vm => vm.Pattern);
        }

        #endregion Public Methods

        #region Overrides

        /// <summary>
        /// Runs after property injection, since it reads every [Inject] property. Each call
        /// rebuilds the commands and subscribes to the child events again.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            // Must be created before any setter that calls SetPropertyAndValidateAllProperties
            // runs, because ValidateAllProperties dereferences it.
            _applicationSettingMenuValidator = new ApplicationSettingMenuValidator(Localization);
            // Starts from the culture currently in use, not a stored value. A change here applies
            // only when SaveGeneralSettings runs.
            SelectedCultureId = Localization.CurrentCulture.LCID;

            // A direct field write, unlike the graphics settings below, which go through their
            // setters.
            _monochromeModeEnabled = (bool)SettingsManager.Settings.MonochromeModeEnabled;
            // Going through the setter also records a stored level above 0 as the remembered
            // level, so turning multisampling off and on restores it.
            MultisamplingLevel = (int)SettingsManager.Settings.MultisamplingLevel;
            UseMipmappingForPaletteImages = (bool)SettingsManager.Settings.UseMipmappingForPaletteImages;
            RenderType = (RenderTypeEnum)SettingsManager.Settings.RenderType;
            // The stored adapter number. SelectedGraphicsAdapter shifts it by one to index into
            // GraphicsAdapters.
            GraphicsAdapter = (int)SettingsManager.Settings.GraphicsAdapter;
            // Index 0 is the localized default entry and the real adapters follow it.
            // SelectedGraphicsAdapter therefore adds 1 to the stored value, so a stored -1 maps to
            // the default entry.
            GraphicsAdapters = new[]
                {
                    Localization.GetLocalizedStringFromResource("ProjectSettingsMenu", "PosDefault")
                }.Concat(D3D9Wrapper.GetAdapters())
                .ToList();

            // These flags and the autosave interval go straight into fields, with no notification
            // and no clamping.
            _allowDuplicateInspectionPlanVersions = (bool)SettingsManager.Settings.AllowDuplicateInspectionPlanVersions;
            _allowTestPlanVersionsNumberChange = (bool)SettingsManager.Settings.AllowTestPlanVersionsNumberChange;
            _allowCompareWithNewerVersions = (bool)SettingsManager.Settings.AllowCompareWithNewerVersions;
            _autosaveEnabled = (bool)SettingsManager.Settings.AutosaveEnabled;
            _autosaveInterval = (int)SettingsManager.Settings.AutosaveInterval;

            // The backup settings go through plain SetProperty setters, and none of them clamp.
            ProjectBackupEnabled = (bool)SettingsManager.Settings.ProjectBackupEnabled;
            ProjectBackupInterval = (int)SettingsManager.Settings.ProjectBackupInterval;
            ProjectBackupCount = (int)SettingsManager.Settings.ProjectBackupCount;

            // Significant digits and the background colour are written directly to their fields.
            _significantDigitsDefault = (uint)SettingsManager.Settings.SignificantDigitsDefault;
            _significantDigitsOne = (uint)SettingsManager.Settings.SignificantDigitsOne;
            _cadViewBackgroundColor = (Color)SettingsManager.Settings.CadViewBackgroundColor;

            // The project folder comes from Workspace, not from SettingsManager, and
            // SaveGeneralSettings writes it back to Workspace.
            _defaultProjectFolder = Workspace.DefaultProjectFolder;
            _defaultTemplateFolder = (string)SettingsManager.Settings.ProjectTemplatesPath;

            // A relative URI also passes TryCreate. Reading Host on it throws, so a relative
            // stored value fails here instead of falling back to the default.
            if (Uri.TryCreate((string)SettingsManager.Settings.LicenseServerUrl, UriKind.RelativeOrAbsolute, out Uri? serverUri))
            {
                _licenseServerHost = serverUri.Host ?? string.Empty;
                // The port is stored as text to match the string-typed LicenseServerPort.
                _licenseServerPort = $"{serverUri.Port}";
            }
            else
            {
                // Falls back to the built-in default URL when the stored value cannot be parsed at
                // all.
                SetLicenseServerUrlTo();
            }

            // A direct field write, like most of the general settings.
            _showActiveUserSessions = (bool)SettingsManager.Settings.ActiveUserSessionsVisible;

            // These run after the injected properties are set and after the validator is created.
            // Their property setters may validate, which needs the validator to be present.
            SettingsCharacteristicConstructor();
            // The stamp section comes after the characteristic section. Its StartValue and
            // IncrementStep setters validate the whole dialog.
            SettingsStampConstructor();
            // Loaded last, because its setters work through the supersampling list that this
            // method creates itself.
            SettingsExportConstructor();

            // Record Commands
            OkBtnCommand = new DirectCommand(SaveCloseSettings, _ => !HasErrors);
            // Apply uses the same HasErrors gate as OK, while Cancel has no gate.
            ApplyBtnCommand = new DirectCommand(SaveSettings, _ => !HasErrors);
            // Discarding only raises the closed event with false. It does not reload the fields.
            CancelBtnCommand = new DirectCommand(DiscardCloseSettings);
            AddSimplifiedIndicationCommand = new DirectCommand(AddSimplifiedIndication);
            DeleteSimplifiedIndicationCommand = new DirectCommand(DeleteSimplifiedIndication);

            // The browse commands open a folder dialog. The default commands act only when the
            // command parameter is the matching exact string.
            BrowseProjectFolderCommand = new DirectCommand(GetProjectFolder);
            BrowseTemplateFolderCommand = new DirectCommand(GetTemplateFolder);
            DefaultProjectFolderCommand = new DirectCommand(SetProjectFolderToDefault);
            DefaultTemplateFolderCommand = new DirectCommand(SetTemplateFolderToDefault);
            // Drops the command parameter and calls SetLicenseServerUrlTo with no URL, which
            // restores the default host and port.
            DefaultLicenseServerUrlCommand = new DirectCommand(_ => SetLicenseServerUrlTo());

            // Add and remove rows of the class-specific title pattern list.
            CreateTitleMappingCommand = new DirectCommand(CreateTitleMapping);
            DeleteTitleMappingCommand = new DirectCommand(DeleteTitleMapping);

            // Create Connection
            ApplicationSettingsImport.ValidationChanged += OnApplicationSettingsOnValidationChanged;
            // All three children share one handler, which revalidates the child and then this
            // dialog.
            ApplicationSettingsAdmin.ValidationChanged += OnApplicationSettingsOnValidationChanged;
            // The admin close handlers are never unsubscribed in DisposeManaged, unlike the
            // validation handlers.
            ApplicationSettingsAdmin.DiscardCloseSettings += DiscardCloseSettings;
            // The admin tab can close the whole dialog, either saving or discarding, through these
            // two events.
            ApplicationSettingsAdmin.SaveCloseSettings += SaveCloseSettings;
            ApplicationSettingsAnnotations.ValidationChanged += OnApplicationSettingsOnValidationChanged;

            // Every Initialize call opens the dialog on the first tab.
            SelectedTabIndex = 0;
        }

        /// <summary>
        /// Detaches the three validation handlers added in Initialize, so the child view models
        /// stop calling back into this instance.
        /// </summary>
        protected override void DisposeManaged()
        {
            // Remove Connection
            ApplicationSettingsImport.ValidationChanged -= OnApplicationSettingsOnValidationChanged;
            ApplicationSettingsAdmin.ValidationChanged -= OnApplicationSettingsOnValidationChanged;
            ApplicationSettingsAnnotations.ValidationChanged -= OnApplicationSettingsOnValidationChanged;

            // The base cleanup runs after this class has detached its own handlers.
            base.DisposeManaged();
        }

        #endregion Overrides

        #region Validate from Sub-ViewModels

        /// <summary>
        /// Receives the child view model whose validation changed.
        /// </summary>
        private void OnApplicationSettingsOnValidationChanged(ValidationViewModelBase validatedObject)
        {
            // Revalidates the changed sub-item first, then this dialog's rules, so HasErrors
            // reflects both.
            ValidateSubItems(validatedObject);
            // This also reruns this dialog's own validator, so a child error and a local error
            // both show in HasErrors.
            ValidateAllProperties();
        }

        #endregion Validate from Sub-ViewModels

        #region Save Settings

        /// <summary>
        /// Save all options in accordance to validation rules
        /// </summary>
        private void SaveSettings(object? obj)
        {
            // Logs one entry for each save, whether it comes from Apply, OK or the admin tab.
            Logger.Info("Save application settings");

            // Saving order: general settings first, so that a culture change applies before the
            // title mappings are rebuilt. Everything is persisted together by SettingsManager.Save
            // at the end.
            SaveGeneralSettings();
            // Stamp settings are saved after the characteristic settings, so the palette and
            // numbering values are written once the title mappings are rebuilt.
            SaveCharacteristicSettings();
            SaveStampSettings();
            // The child tabs save in sequence between this dialog's own sections.
            ApplicationSettingsImport.SaveSettings();
            SaveExportSettings();
            ApplicationSettingsAnnotations.SaveSettings();
            ApplicationSettingsAdmin.SaveSettings();

            // The rebuild event is only published when a project is open.
            if (Workspace.GetActiveProject() != null)
            {
                // A signal for the open project to rebuild its characteristic list under the new
                // settings.
                PublishEvent(new CharacteristicListForceFullRebuildEvent());
            }

            // If any earlier step throws, this persist call is skipped. Values already assigned to
            // SettingsManager.Settings stay in memory.
            SettingsManager.Save();
        }

        private void SaveGeneralSettings()
        {
            // Written before the culture check, so Workspace has the user's folder even when the
            // culture does not change.
            Workspace.DefaultProjectFolder = _defaultProjectFolder;
            // The project folder is written before the culture switch and then read back
            // afterwards. The culture change may alter Workspace.DefaultProjectFolder, and the
            // read-back keeps the field in step with it.
            if (Localization.CurrentCulture.LCID != _selectedCultureId)
            {
                // new CultureInfo(int) throws for an LCID that is not supported, which stops the
                // rest of the save.
                Localization.CurrentCulture = new CultureInfo(_selectedCultureId);
                _defaultProjectFolder = Workspace.DefaultProjectFolder;
            }

            // Graphics settings are copied from the fields without further checks.
            SettingsManager.Settings.MonochromeModeEnabled.Value = _monochromeModeEnabled;
            SettingsManager.Settings.MultisamplingLevel.Value = _multisamplingLevel;
            SettingsManager.Settings.UseMipmappingForPaletteImages.Value = _useMipmappingForPaletteImages;
            SettingsManager.Settings.RenderType.Value = _renderType;
            SettingsManager.Settings.GraphicsAdapter.Value = _graphicsAdapter;

            SettingsManager.Settings.AllowDuplicateInspectionPlanVersions.Value = _allowDuplicateInspectionPlanVersions;
            SettingsManager.Settings.AllowTestPlanVersionsNumberChange.Value = _allowTestPlanVersionsNumberChange;
            SettingsManager.Settings.AllowCompareWithNewerVersions.Value = _allowCompareWithNewerVersions;
            SettingsManager.Settings.AutosaveEnabled.Value = _autosaveEnabled;
            // Read through the getter, which returns the field as it is. A value of 0 loaded
            // straight into the field at load is saved back unchanged.
            SettingsManager.Settings.AutosaveInterval.Value = AutosaveInterval;

            SettingsManager.Settings.ProjectBackupEnabled.Value = ProjectBackupEnabled;
            SettingsManager.Settings.ProjectBackupInterval.Value = ProjectBackupInterval;
            SettingsManager.Settings.ProjectBackupCount.Value = ProjectBackupCount;

            // The colour and template path are written from their fields.
            SettingsManager.Settings.CadViewBackgroundColor.Value = _cadViewBackgroundColor;
            SettingsManager.Settings.ProjectTemplatesPath.Value = _defaultTemplateFolder;
            // The URL is always rebuilt with the https scheme and a trailing slash. Any path or
            // other scheme in the stored value is lost.
            SettingsManager.Settings.LicenseServerUrl.Value = $"https://{LicenseServerHost}:{LicenseServerPort}/";

            // The last value in the general section.
            SettingsManager.Settings.ActiveUserSessionsVisible.Value = _showActiveUserSessions;
        }

        private void SaveCharacteristicSettings()
        {
            // Only the Pattern strings are stored, not the view models.
            SettingsManager.Settings.TitlePattern.Value = _titlePatternVariable.Pattern;
            SettingsManager.Settings.TitlePatternAttributive.Value = _titlePatternAttributive.Pattern;
            // After saving, the rows are rebuilt from the normalized map. This drops duplicate
            // classes and refreshes names under the culture that SaveGeneralSettings may just have
            // changed.
            SettingsManager.Settings.TitlePatternMappings.Value = CreateDictionary(_titlePatterns);
            // Assigning a new list raises the TitlePatterns notification, so the view shows the
            // rebuilt rows.
            TitlePatterns = CreateList(SettingsManager.Settings.TitlePatternMappings.Value, Localization.CurrentCulture.TwoLetterISOLanguageName);

            SettingsManager.Settings.CharacteristicChamferVariable.Value = _chamferVariable;
            SettingsManager.Settings.CharacteristicChamferEdges.Value = _chamferEdges;
            SettingsManager.Settings.CharacteristicChamferEdgesSetMissingNull.Value = _chamferEdgesSetMissingNull;
            SettingsManager.Settings.CharacteristicVarSetMissingNull.Value = _characteristicVarSetMissingNull;
            SettingsManager.Settings.MultiCharacteristicSplitt.Value = _multiCharacteristicSplitt;
            SettingsManager.Settings.CharacteristicRadiusEnable.Value = _radiusEnable;
            SettingsManager.Settings.CharacteristicUseRoundnessOrLengthToleranceForRadius.Value = _useRoundnesToleranceOrLenghtTolerance;
            // Stored as uint, matching the fields.
            SettingsManager.Settings.SignificantDigitsDefault.Value = _significantDigitsDefault;
            SettingsManager.Settings.SignificantDigitsOne.Value = _significantDigitsOne;
            SettingsManager.Settings.CharacteristicAngleDimensions.Value = _angleDimensions;
            SettingsManager.Settings.CharacteristictGdtNullTolerance.Value = _gdtNullTolerance;
            SettingsManager.Settings.CharacteristicRoughnessNullTolerance.Value = _roughnessNullTolerance;
            SettingsManager.Settings.CharacteristicTheoreticDimensionUseTolerace.Value = _theoreticDimensionUseTolerance;
            SettingsManager.Settings.CharacteristicRoughDimensionUseTolerance.Value = _roughDimensionUseTolerance;
            SettingsManager.Settings.CharacteristicAuxiliaryDimensionUseTolerance.Value = _auxiliaryDimensionUseTolerance;
            SettingsManager.Settings.AllowMultipleCharacteristicTags.Value = _allowMultipleCharacteristicTags;
            SettingsManager.Settings.ConfirmCharacteristicDelete.Value = _deleteConfirmation;

            SettingsManager.Settings.CharacteristicAttributiveCharacteristic.Value = _attributiveCharacteristic;
            SettingsManager.Settings.CharacteristicVariableCharacteristic.Value = _variableCharacteristic;
            SettingsManager.Settings.CharacteristicInfotextCharacteristic.Value = _infotextCharacteristic;
            SettingsManager.Settings.CharacteristicAuxiliaryDimension.Value = _auxiliaryDimension;
            SettingsManager.Settings.CharacteristicDimensionNominalValueNull.Value = _dimensionNominalValueNull;
            SettingsManager.Settings.CharacteristicDimensionWithoutTolerance.Value = _dimensionWithoutTolerance;
            SettingsManager.Settings.CharacteristicTheoreticDimension.Value = _theoreticDimension;
            SettingsManager.Settings.CharacteristicRoughDimension.Value = _roughDimension;
            SettingsManager.Settings.CharacteristicControlDimension.Value = _controlDimension;
            SettingsManager.Settings.CharacteristicMinMax.Value = _minMax;
            SettingsManager.Settings.CharacteristicMinMaxNullTolerance.Value = _minMaxNullTolerance;
            SettingsManager.Settings.CharacteristicRoughness.Value = _roughness;
            SettingsManager.Settings.CharacteristicGeometricDimensioningTolerancing.Value = _gDTolerancing;

            // Iterates over a snapshot so that incomplete entries can be removed from the
            // observable collection during the loop. Entries with an empty key or value are
            // dropped from the UI and from storage.
            foreach (RoughnessDictionary d in RoughnessDictionary.ToArray())
            {
                // A row is kept only when both its key and value are non-empty. For example,
                // ("Ra", "") is removed and ("Ra", "0.8") is kept.
                if (d.Key.IsNullOrEmpty() || d.Value.IsNullOrEmpty())
                {
                    RoughnessDictionary.Remove(d);
                }
            }

            // Stores fresh copies, so later edits in the dialog do not change the saved setting
            // until the next save.
            SettingsManager.Settings.RoughnessDictionary.Value = new ObservableCollection<RoughnessDictionary>(RoughnessDictionary
                .Select(m => new RoughnessDictionary(m.Key, m.Value)));
            // Stores 0 when the option is off, otherwise the clamped value.
            SettingsManager.Settings.CharacteristicCreateWithMinimumDecimalPlaces.Value = _characteristicCreateWithMinimumDecimalPlaces;
            SettingsManager.Settings.CharacteristicCreateAnglesDecimal.Value = _characteristicCreateAnglesDecimal;
        }

        private void SaveExportSettings()
        {
            // These values are read through their getters, which return the fields unchanged.
            SettingsManager.Settings.CsvExportHeaderRow.Value = CsvExportHeaderRow;
            SettingsManager.Settings.DfdFileAdvancedFormat.Value = DfdFileAdvancedFormat;
            SettingsManager.Settings.ExportDrawingOnSave.Value = ExportDrawingOnSave;
            // Works on a shallow copy so that assigning Value gives the setting a new instance.
            // ImageOptions is replaced with a new object rather than mutated, so the stored
            // instance's options are not touched through the shared reference.
            TargetParameter drawParameter = SettingsManager.Settings.GraphicsExportDrawing.Value.ShallowCopy();
            // uint.Parse throws when the bit text is null or not numeric. For example, "24" parses
            // to 24. Enum.Parse is case-sensitive and throws for a name that is not a
            // RasterImageRescaleEnum member.
            drawParameter.ImageOptions = new ImageOptions
            {
                Bit = uint.Parse(SelectedBitDrawing),
                Width = WidthDrawing,
                Height = HeightDrawing,
                SupersamplingAlgorithm = (RasterImageRescaleEnum)Enum.Parse(typeof(RasterImageRescaleEnum), SelectedSSAlgorithm),
                SupersamplingFactor = SupersamplingFactor,
                Mode = SelectedDrawingExportMode
            };
            // The format string is stored as selected, for example "Png".
            drawParameter.Format = SelectedGraphicsFormatDrawing;
            // If both options are set, DrawingWithoutStamps wins because it is assigned last. If
            // neither is set, the mode copied from the stored parameter is kept.
            if (DrawingOption)
            {
                drawParameter.Mode = "Drawing";
            }
            if (DrawingWithoutOption)
            {
                drawParameter.Mode = "DrawingWithoutStamps";
            }
            // Assigning the copy replaces the stored parameter object.
            SettingsManager.Settings.GraphicsExportDrawing.Value = drawParameter;

            // The same copy-and-replace as the drawing parameter. The stamp Mode string keeps
            // whatever value was stored.
            TargetParameter stampParameter = SettingsManager.Settings.GraphicsExportStamps.Value.ShallowCopy();
            stampParameter.ImageOptions = new ImageOptions
            {
                Bit = uint.Parse(SelectedBitStamps),
                Width = WidthStamps,
                Height = HeightStamps,
                SupersamplingAlgorithm = (RasterImageRescaleEnum)Enum.Parse(typeof(RasterImageRescaleEnum), SelectedSSAlgorithmStamps),
                SupersamplingFactor = SupersamplingFactorStamps,
                Mode = SelectedStampsExportMode
            };
            // The stamp format is set on the copy before it is stored.
            stampParameter.Format = SelectedGraphicsFormatStamps;
            SettingsManager.Settings.GraphicsExportStamps.Value = stampParameter;
            SettingsManager.Settings.ExportStampsOnSave.Value = ExportStampsOnSave;
            // The report path is stored as the setter last received it.
            SettingsManager.Settings.ExcelReportsPath.Value = ExcelReportsPath;
            SettingsManager.Settings.UseExcelForTableExport.Value = _useExcelForTableExport;
            SettingsManager.Settings.TransferDirectlyToExcel.Value = _transferDirectlyToExcel;
            SettingsManager.Settings.OpenExcelAfterExport.Value = _openExcelAfterExport;
            // The filename pattern is stored as typed.
            SettingsManager.Settings.StampExportFilenamePattern.Value = StampExportFilenamePattern;
        }

        /// <summary>
        /// Save Stamp Settings
        /// </summary>
        private void SaveStampSettings()
        {
            // Stored without clamping. Any range check comes only from the validation that gates
            // OK and Apply.
            SettingsManager.Settings.DefaultStampStartValue.Value = StartValue;
            SettingsManager.Settings.DefaultStampIncrementSetting.Value = IncrementStep;
            SettingsManager.Settings.MinimumStampNumberDigits.Value = MinimumStampNumberDigits;
            SettingsManager.Settings.MergedCharacteristicNumber.Value = MergedCharacteristicNumber;

            SettingsManager.Settings.AutomaticTransfer.Value = AutomaticTransfer;
            // Round-trips through the ColorPalette getter and setter. For example, a custom Add A
            // and Remove B are stored as [A, B], and the next load sees that this differs from the
            // default and restores Custom with A and B.
            SettingsManager.Settings.RedGreenColorPalette.Value = ColorPalette;
            // CompareVisualization is stored as it is.
            SettingsManager.Settings.RedGreenVisualization.Value = CompareVisualization;
            // Only an open project receives the tag update event.
            if (Workspace.GetActiveProject() != null)
            {
                CharacteristicTagsUpdatedEvent characteristicTagsUpdatedEvent = new CharacteristicTagsUpdatedEvent();
                PublishEvent(characteristicTagsUpdatedEvent);
            }
        }

        #endregion Save Settings

        #region IResultDialog Members

        /// <summary>
        /// Raised with true after a successful save-and-close and with false after a discard.
        /// </summary>
        public event EventHandler<ResultDialogClosedEventArgs>? ResultDialogClosedEvent;

        #endregion IResultDialog Members

        #region External Properties

        /// <summary>
        /// Filled by Ninject property injection before Initialize. Initialize and later methods use
        /// these without null checks.
        /// </summary>
        [Inject]
        public ILocalization Localization { get; set; }

        [Inject]
        public ISettingsManager SettingsManager { get; set; }

        [Inject]
        public ILicenseChecker LicenseChecker { get; set; }

        [Inject]
        public IDialogService DialogService { get; set; }

        [Inject]
        public ILogging Logger { get; set; }

        [Inject]
        public IViewModelFactory ViewModelFactory { get; set; }

        [Inject]
        public Workspace Workspace { get; set; }

        /// <summary>
        /// The child tab view models are injected, so their lifetime is managed outside this class.
        /// </summary>
        [Inject]
        public ApplicationSettingsImportViewModel ApplicationSettingsImport { get; set; }

        [Inject]
        public ApplicationSettingsAdminViewModel ApplicationSettingsAdmin { get; set; }

        [Inject]
        public ApplicationSettingsAnnotationsViewModel ApplicationSettingsAnnotations { get; set; }

        #endregion External Properties

        #region Tab

        /// <summary>
        /// Bound to the active tab, and reset to 0 at the end of Initialize.
        /// </summary>
        public int SelectedTabIndex
        {
            get => _selectedTabIndex;
            set => SetProperty(ref _selectedTabIndex, value);
        }

        /// <summary>
        /// Available with enabled annotations plus the pro option, or always in demo mode.
        /// </summary>
        public bool AnnotationSettingsAccessible => ((bool)SettingsManager.Settings.AnnotationsEnabled && HasProOption) || LicenseChecker.IsDemo;

        #endregion Tab

        #region Window

        /// <summary>
        /// Looked up again on every read, so it follows the current culture.
        /// </summary>
        public string DialogTitle => Localization.GetLocalizedStringFromResource("UIResources", "SettingsMenuWindowTitle");
        /// <summary>
        /// A plain auto property with no change notification.
        /// </summary>
        public Point TopLeft { get; set; }

        /// <summary>
        /// The default window width is 1000, and SetProperty notifies on change.
        /// </summary>
        private double _width = 1000;

        public double Width
        {
            get => _width;
            set => SetProperty(ref _width, value);
        }

        /// <summary>
        /// The default window height is 640.
        /// </summary>
        private double _height = 640;

        public double Height
        {
            get => _height;
            set => SetProperty(ref _height, value);
        }

        #endregion Window

        #region Bottom-Buttons

        /// <summary>
        /// These commands are null until Initialize creates them.
        /// </summary>
        public ICommand OkBtnCommand { get; set; }
        public ICommand ApplyBtnCommand { get; set; }
        public ICommand CancelBtnCommand { get; set; }
        public ICommand AddSimplifiedIndicationCommand { get; set; }
        public ICommand DeleteSimplifiedIndicationCommand { get; set; }

        /// <summary>
        /// The parameter is ignored. The method also handles the admin tab's discard event.
        /// </summary>
        private void DiscardCloseSettings(object? obj)
        {
            // Reports the dialog as closed without saving. Values already stored by an earlier
            // Apply remain.
            ResultDialogClosedEventArgs args = new ResultDialogClosedEventArgs(false);
            ResultDialogClosedEvent?.Invoke(this, args);
        }

        /// <summary>
        /// Subscribed to the admin tab's save event as well as used by OK.
        /// </summary>
        private void SaveCloseSettings(object? obj)
        {
            // The progress-finished event is raised even if saving throws. The closed event is
            // only raised when saving succeeds.
            PublishEvent(new ProgramProgressStartEvent("Progress_SaveSettings"));
            try
            {
                // Passes null because SaveSettings does not use its parameter.
                SaveSettings(null);
            }
            finally
            {
                PublishEvent(new ProgramProgressFinishedEvent(""));
            }

            // Reached only when SaveSettings returns normally. An exception leaves the dialog
            // open.
            ResultDialogClosedEvent?.Invoke(this, new ResultDialogClosedEventArgs(true));
        }

        private void AddSimplifiedIndication(object? obj)
        {
            // The new row starts empty. If it is still empty at save, SaveCharacteristicSettings
            // removes it.
            RoughnessDictionary.Add(new RoughnessDictionary("", ""));
        }

        private void DeleteSimplifiedIndication(object? obj)
        {
            // The command parameter must be a RoughnessDictionary, otherwise the cast throws.
            RoughnessDictionary.Remove((RoughnessDictionary)obj);
        }

        #endregion Bottom-Buttons

        #region Misc-Tab

        #region LifeCycle

        /// <summary>
        /// Range limits exposed for binding. The StartValue and IncrementStep setters do not clamp
        /// to them.
        /// </summary>
        public int MinStart { get; } = 0;
        public int MaxStart { get; } = 999999;

        public int MinIncrement { get; } = 1;
        public int MaxIncrement { get; } = 9999;

        /// <summary>
        /// Starts at 1 and is replaced in SettingsStampConstructor.
        /// </summary>
        private int _incrementStep = 1;

        #endregion LifeCycle

        #region Browse-/Path-/Default-Methods

        public ICommand BrowseProjectFolderCommand { get; set; }
        public ICommand BrowseTemplateFolderCommand { get; set; }
        public ICommand DefaultProjectFolderCommand { get; set; }
        public ICommand DefaultTemplateFolderCommand { get; set; }

        public ICommand DefaultLicenseServerUrlCommand { get; set; }

        /// <summary>
        /// Get Selected ProjectFolder
        /// </summary>
        private void GetProjectFolder(object? obj)
        {
            // The dialog opens at the currently configured folder.
            FolderBrowserDialogSettings folderBrowserDialogSettings = new FolderBrowserDialogSettings
            {
                SelectedPath = DefaultProjectFolder,
                Description = Localization.GetLocalizedStringFromResource("UIResources", "SetDefaultProjectFolder"),
            };
            // A result of null and a result of false are treated the same way.
            bool? result = DialogService.ShowFolderBrowserDialog(folderBrowserDialogSettings);
            // The folder is only taken when the dialog returns true. A cancelled dialog or a null
            // result leaves it unchanged.
            if (result != null && result.Value)
            {
                // Goes through the setter, so the view updates. Nothing is stored until a save.
                DefaultProjectFolder = folderBrowserDialogSettings.SelectedPath;
            }
        }

        /// <summary>
        /// Get Selected TemplateFolder
        /// </summary>
        private void GetTemplateFolder(object? obj)
        {
            // The same flow as GetProjectFolder, but for the template folder.
            FolderBrowserDialogSettings folderBrowserDialogSettings = new FolderBrowserDialogSettings
            {
                SelectedPath = DefaultTemplateFolder,
                Description = Localization.GetLocalizedStringFromResource("UIResources", "SetDefaultTemplateFolder"),
            };
            bool? result = DialogService.ShowFolderBrowserDialog(folderBrowserDialogSettings);
            if (result != null && result.Value)
            {
                // Like the project folder, this is stored only at save.
                DefaultTemplateFolder = folderBrowserDialogSettings.SelectedPath;
            }
        }

        /// <summary>
        /// Set Default ProjectFolder
        /// </summary>
        private void SetProjectFolderToDefault(object? obj)
        {
            // A parameter that is not a string is ignored.
            string? folderString = obj as string;
            if (folderString == null)
            {
                return;
            }

            // Only acts on the exact parameter "DefaultProjectFolder", matched case-sensitively.
            if (!folderString.Equals("DefaultProjectFolder"))
            {
                return;
            }

            // Personal is the user's documents folder.
            string path = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            // The folder name is localized, so the default path depends on the UI language.
            string projectFolderName = Localization.GetLocalizedStringFromResource("UIResources", "ProjectFolderName");
            // For example, the documents path combined with the localized name gives the default
            // project folder.
            DefaultProjectFolder = Path.Combine(path, projectFolderName);
        }

        /// <summary>
        /// Set Default TemplateFolder
        /// </summary>
        private void SetTemplateFolderToDefault(object? obj)
        {
            string? folderString = obj as string;
            if (folderString == null)
            {
                return;
            }

            // Only acts on the exact parameter "DefaultTemplateFolder", matched case-sensitively.
            if (!folderString.Equals("DefaultTemplateFolder"))
            {
                return;
            }

            // The template folder name is a fixed string and is not localized.
            DefaultTemplateFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "infra-Convert Templates");
        }

        #endregion Browse-/Path-/Default-Methods

        /// <summary>
        /// Called by SetPropertyAndValidateAllProperties and by the child validation handler.
        /// </summary>
        public override void ValidateAllProperties()
        {
            // Runs this dialog's own rules first, then the base validation.
            ValidationResult = _applicationSettingMenuValidator!.Validate(this);
            // The base validation then combines the result with the sub-item validation.
            base.ValidateAllProperties();
        }

        #endregion Misc-Tab

        #region General-Tab

        #region Other

        /// <summary>
        /// Reads the value each time it is asked, with no notification.
        /// </summary>
        public bool UserHasAdministrativeRights => SettingsManager.UserHasAdministrativeRights;

        #endregion Other

        public bool MonochromeModeEnabled
        {
            get => _monochromeModeEnabled;
            set => SetProperty(ref _monochromeModeEnabled, value);
        }

        public bool AllowDuplicateInspectionPlanVersions
        {
            get => _allowDuplicateInspectionPlanVersions;
            set => SetProperty(ref _allowDuplicateInspectionPlanVersions, value);
        }

        public bool AllowTestPlanVersionsNumberChange
        {
            get => _allowTestPlanVersionsNumberChange;
            set => SetProperty(ref _allowTestPlanVersionsNumberChange, value);
        }

        public bool AllowCompareWithNewerVersions
        {
            get => _allowCompareWithNewerVersions;
            set => SetProperty(ref _allowCompareWithNewerVersions, value);
        }

        public bool AutosaveEnabled
        {
            get => _autosaveEnabled;
            set => SetProperty(ref _autosaveEnabled, value);
        }

        /// <summary>
        /// The value is clamped only when it is set through this property.
        /// </summary>
        public int AutosaveInterval
        {
            get => _autosaveInterval;
            set
            {
                // Clamps to at least 1, so an interval of zero or a negative interval can never be
                // stored.
                value = Math.Max(1, value);
                // For example, setting 0 or -5 stores 1 and raises a notification only if the
                // field was not already 1.
                SetProperty(ref _autosaveInterval, value);
            }
        }

        public Color CadViewBackgroundColor
        {
            get => _cadViewBackgroundColor;
            set => SetProperty(ref _cadViewBackgroundColor, value);
        }

        /// <summary>
        /// Changing this only records the choice. The culture switches at save.
        /// </summary>
        public int SelectedCultureId
        {
            get => _selectedCultureId;
            set => SetProperty(ref _selectedCultureId, value);
        }

        /// <summary>
        /// This is written back to Workspace at save, not into the settings store.
        /// </summary>
        public string? DefaultProjectFolder
        {
            get => _defaultProjectFolder;
            set => SetProperty(ref _defaultProjectFolder, value);
        }

        public string? DefaultTemplateFolder
        {
            get => _defaultTemplateFolder;
            set => SetProperty(ref _defaultTemplateFolder, value);
        }

        /// <summary>
        /// Each edit revalidates the whole dialog, so the OK and Apply commands follow the host's
        /// validity.
        /// </summary>
        public string LicenseServerHost
        {
            get => _licenseServerHost;
            set => SetPropertyAndValidateAllProperties(ref _licenseServerHost, value);
        }

        /// <summary>
        /// Held as text, so a non-numeric port stays in the field until validation rejects it.
        /// </summary>
        public string LicenseServerPort
        {
            get => _licenseServerPort;
            set => SetPropertyAndValidateAllProperties(ref _licenseServerPort, value);
        }

        public bool ShowActiveUserSessions
        {
            get => _showActiveUserSessions;
            set => SetProperty(ref _showActiveUserSessions, value);
        }

        /// <summary>
        /// Used both at load, when the stored URL cannot be parsed, and by the default command.
        /// </summary>
        private void SetLicenseServerUrlTo(string? url = null)
        {
            // Uses the static default settings, not the injected manager. The Uri constructor
            // throws if the given or default URL is invalid.
            var defaultUri = new Uri(url ?? (string)Telvatec.Syretia.CrossCutting.Settings.SettingsManager.DefaultSettings.LicenseServerUrl);
            // Goes through the validating setters, which is why the validator must exist before
            // the fallback in Initialize.
            LicenseServerHost = defaultUri.Host;
            // For the default URL, an https address with no port yields "443".
            LicenseServerPort = $"{defaultUri.Port}";
        }

        #endregion General-Tab

        #region Characteristic-Tab

        public uint SignificantDigitsDefault
        {
            get => _significantDigitsDefault;
            set => SetProperty(ref _significantDigitsDefault, value);
        }

        public uint SignificantDigitsOne
        {
            get => _significantDigitsOne;
            set => SetProperty(ref _significantDigitsOne, value);
        }

        public bool AllowMultipleCharacteristicTags
        {
            get => _allowMultipleCharacteristicTags;
            set => SetProperty(ref _allowMultipleCharacteristicTags, value);
        }

        public bool DeleteConfirmation
        {
            get => _deleteConfirmation;
            set => SetProperty(ref _deleteConfirmation, value);
        }

        /// <summary>
        /// The view model is replaced only by assignment. Edits to its Pattern go straight into the
        /// same instance.
        /// </summary>
        public TitlePatternViewModel TitlePatternVariable
        {
            get => _titlePatternVariable;
            set => SetProperty(ref _titlePatternVariable, value);
        }

        public TitlePatternViewModel TitlePatternAttributive
        {
            get => _titlePatternAttributive;
            set => SetProperty(ref _titlePatternAttributive, value);
        }

        /// <summary>
        /// A new list must be assigned for the view to refresh. The create and delete commands do
        /// this.
        /// </summary>
        public List<TitlePatternViewModel> TitlePatterns
        {
            get => _titlePatterns;
            set => SetProperty(ref _titlePatterns, value);
        }

        public ICommand CreateTitleMappingCommand { get; set; }
        public ICommand DeleteTitleMappingCommand { get; set; }

        /// <summary>
        /// Appends a row with a starting pattern and the first localized class.
        /// </summary>
        private void CreateTitleMapping(object? obj)
        {
            TitlePatternViewModel viewModel = ViewModelFactory.CreateTitlePatternViewModel("{TXT}");
            // Defaults the new row to the first localized class. This throws if no characteristic
            // classes were loaded.
            viewModel.Class = _localizedClasses.First();
            // The new row shares the same class list as the existing rows.
            viewModel.Classes = _localizedClasses;
            // Creates a new list instance so that the setter's change notification fires and the
            // view refreshes.
            TitlePatterns = TitlePatterns.Append(viewModel).ToList();
        }

        /// <summary>
        /// If the parameter is not a TitlePatternViewModel, Remove gets null and removes nothing,
        /// but the list is still reassigned.
        /// </summary>
        private void DeleteTitleMapping(object? obj)
        {
            // Removes from the current list, then reassigns a copy so that SetProperty sees a
            // different reference and notifies.
            TitlePatterns.Remove(obj as TitlePatternViewModel);
            // The copy holds the same row objects, only in a new list.
            TitlePatterns = TitlePatterns.ToList();
        }

        public bool ChamferVariable
        {
            get => _chamferVariable;
            set => SetProperty(ref _chamferVariable, value);
        }

        public bool ChamferEdgesSetMissingNull
        {
            get => _chamferEdgesSetMissingNull;
            set => SetProperty(ref _chamferEdgesSetMissingNull, value);
        }

        public bool CharacteristicVarSetMissingNull
        {
            get => _characteristicVarSetMissingNull;
            set => SetProperty(ref _characteristicVarSetMissingNull, value);
        }

        public bool ChamferEdges
        {
            get => _chamferEdges;
            set => SetProperty(ref _chamferEdges, value);
        }

        public bool MultiCharacteristicSplitt
        {
            get => _multiCharacteristicSplitt;
            set => SetProperty(ref _multiCharacteristicSplitt, value);
        }

        /// <summary>
        /// Indicates if the user has the pro license option
        /// </summary>
        public bool HasProOption => LicenseChecker.HasProOption;

        public bool RadiusEnable
        {
            get => _radiusEnable;
            set => SetProperty(ref _radiusEnable, value);
        }

        public bool UseRoundnesToleranceOrLenghtTolerance
        {
            get => _useRoundnesToleranceOrLenghtTolerance;
            set => SetProperty(ref _useRoundnesToleranceOrLenghtTolerance, value);
        }

        public bool GdtNullTolerance
        {
            get => _gdtNullTolerance;
            set => SetProperty(ref _gdtNullTolerance, value);
        }

        public bool RoughnessNullTolerance
        {
            get => _roughnessNullTolerance;
            set => SetProperty(ref _roughnessNullTolerance, value);
        }

        public bool TheoreticDimensionUseTolerance
        {
            get => _theoreticDimensionUseTolerance;
            set => SetProperty(ref _theoreticDimensionUseTolerance, value);
        }

        public bool RoughDimensionUseTolerance
        {
            get => _roughDimensionUseTolerance;
            set => SetProperty(ref _roughDimensionUseTolerance, value);
        }

        public bool AuxiliaryDimensionUseTolerance
        {
            get => _auxiliaryDimensionUseTolerance;
            set => SetProperty(ref _auxiliaryDimensionUseTolerance, value);
        }

        public bool AngleDimensions
        {
            get => _angleDimensions;
            set => SetProperty(ref _angleDimensions, value);
        }

        public CreateCharacteristicOptionEnum AuxiliaryDimension
        {
            get => _auxiliaryDimension;
            set => SetProperty(ref _auxiliaryDimension, value);
        }

        public CreateCharacteristicOptionEnum AttributiveCharacteristic
        {
            get => _attributiveCharacteristic;
            set => SetProperty(ref _attributiveCharacteristic, value);
        }

        public CreateCharacteristicOptionEnum VariableCharacteristic
        {
            get => _variableCharacteristic;
            set => SetProperty(ref _variableCharacteristic, value);
        }

        public CreateCharacteristicOptionEnum InfotextCharacteristic
        {
            get => _infotextCharacteristic;
            set => SetProperty(ref _infotextCharacteristic, value);
        }

        public CreateCharacteristicOptionEnum DimensionNominalValueNull
        {
            get => _dimensionNominalValueNull;
            set => SetProperty(ref _dimensionNominalValueNull, value);
        }

        public CreateCharacteristicOptionEnum DimensionWithoutTolerance
        {
            get => _dimensionWithoutTolerance;
            set => SetProperty(ref _dimensionWithoutTolerance, value);
        }

        public CreateCharacteristicOptionEnum TheoreticDimension
        {
            get => _theoreticDimension;
            set => SetProperty(ref _theoreticDimension, value);
        }

        public CreateCharacteristicOptionEnum RoughDimension
        {
            get => _roughDimension;
            set => SetProperty(ref _roughDimension, value);
        }

        public CreateCharacteristicOptionEnum ControlDimension
        {
            get => _controlDimension;
            set => SetProperty(ref _controlDimension, value);
        }

        public MinMaxOptionEnum MinMax
        {
            get => _minMax;
            set => SetProperty(ref _minMax, value);
        }

        public bool MinMaxNullTolerance
        {
            get => _minMaxNullTolerance;
            set => SetProperty(ref _minMaxNullTolerance, value);
        }

        public SetValueOptionEnum Roughness
        {
            get => _roughness;
            set => SetProperty(ref _roughness, value);
        }

        public SetValueOptionEnum GdTolerancing
        {
            get => _gDTolerancing;
            set => SetProperty(ref _gDTolerancing, value);
        }

        /// <summary>
        /// The add and delete commands change the collection's contents, not this reference.
        /// </summary>
        public ObservableCollection<RoughnessDictionary> RoughnessDictionary
        {
            get => _roughnessDictionary;
            set => SetProperty(ref _roughnessDictionary, value);
        }

        public int CharacteristicCreateWithMinimumDecimalPlaces
        {
            get => _characteristicCreateWithMinimumDecimalPlaces;
            // Clamps to at least 1 through the property. A value of 0 is only reachable by writing
            // the field directly in the toggle setter below.
            set => SetProperty(ref _characteristicCreateWithMinimumDecimalPlaces, Math.Max(1, value));
        }

        public bool CharacteristicCreateAnglesDecimal
        {
            get => _characteristicCreateAnglesDecimal;
            set => SetProperty(ref _characteristicCreateAnglesDecimal, value);
        }

        public bool CharacteristicIsCreatedWithMinimumDecimalPlaces
        {
            // For example, stored 0 reads as false. Setting true stores 3, and setting false later
            // stores 0. Setting true while the value is 5 keeps 5.
            get => CharacteristicCreateWithMinimumDecimalPlaces != 0;
            set
            {
                // Enabling the toggle from 0 defaults it to 3 places. Enabling it while a value is
                // already set keeps that value.
                if (value && CharacteristicCreateWithMinimumDecimalPlaces == 0)
                {
                    CharacteristicCreateWithMinimumDecimalPlaces = 3;
                }
                else if (!value)
                {
                    // Bypasses the clamping setter so that 0 can represent the disabled state.
                    _characteristicCreateWithMinimumDecimalPlaces = 0;
                    OnPropertyChanged(nameof(CharacteristicCreateWithMinimumDecimalPlaces));
                }

                // Raised on every set, even when neither branch changes the value.
                OnPropertyChanged(nameof(CharacteristicIsCreatedWithMinimumDecimalPlaces));
            }
        }
        #endregion Characteristic-Tab

        #region Export-Tab

        /// <summary>
        /// Uses a manual ordinal equality check instead of SetProperty, with no validation.
        /// </summary>
        public string ExcelReportsPath
        {
            get => _excelReportsPath;
            set
            {
                // Two null values count as equal, so assigning null twice raises one notification.
                if (string.Equals(_excelReportsPath, value))
                {
                    return;
                }

                _excelReportsPath = value;
                OnPropertyChanged(nameof(ExcelReportsPath));
            }
        }

        public bool UseExcelForTableExport
        {
            get => _useExcelForTableExport;
            set => SetProperty(ref _useExcelForTableExport, value);
        }

        public bool TransferDirectlyToExcel
        {
            get => _transferDirectlyToExcel;
            set => SetProperty(ref _transferDirectlyToExcel, value);
        }

        public bool OpenExcelAfterExport
        {
            get => _openExcelAfterExport;
            set => SetProperty(ref _openExcelAfterExport, value);
        }

        #region Drawing-Export

        /// <summary>
        /// DrawingOption and DrawingWithoutOption are separate fields. Setting one does not clear
        /// the other.
        /// </summary>
        public bool DrawingOption
        {
            get => _drawingOption;
            set
            {
                if (_drawingOption.Equals(value))
                {
                    return;
                }

                _drawingOption = value;
                OnPropertyChanged(nameof(DrawingOption));
            }
        }
        public bool DrawingWithoutOption
        {
            get => _drawingWithoutOption;
            set
            {
                if (_drawingWithoutOption.Equals(value))
                {
                    return;
                }

                _drawingWithoutOption = value;
                OnPropertyChanged(nameof(DrawingWithoutOption));
            }
        }

        /// <summary>
        /// Backed by _exportDrawingOnSaveUi and notifies only on change.
        /// </summary>
        public bool ExportDrawingOnSave
        {
            get => _exportDrawingOnSaveUi;
            set
            {
                if (_exportDrawingOnSaveUi.Equals(value))
                {
                    return;
                }

                _exportDrawingOnSaveUi = value;
                OnPropertyChanged(nameof(ExportDrawingOnSave));
            }
        }

        #endregion Drawing-Export

        #region Stamp- / Text-Export

        public bool CsvExportHeaderRow
        {
            get => _csvExportHeaderRow;
            set => SetProperty(ref _csvExportHeaderRow, value);
        }

        public bool DfdFileAdvancedFormat
        {
            get => _dfdFileAdvancedFormat;
            set => SetProperty(ref _dfdFileAdvancedFormat, value);
        }

        /// <summary>
        /// This setter has no lower bound, so zero is accepted here.
        /// </summary>
        public uint WidthDrawing
        {
            get => _widthDrawing;
            set
            {
                if (_widthDrawing.Equals(value))
                {
                    return;
                }
                _widthDrawing = value;
                OnPropertyChanged(nameof(WidthDrawing));
            }
        }

        public uint HeightDrawing
        {
            get => _heightDrawing;
            set
            {
                if (_heightDrawing.Equals(value))
                {
                    return;
                }

                _heightDrawing = value;
                OnPropertyChanged(nameof(HeightDrawing));
            }
        }

        /// <summary>
        /// There is no equality check, so every assignment raises a notification, even with an
        /// equal list.
        /// </summary>
        public List<string> GraphicsFormatDrawing
        {
            get => _graphicsFormatDrawing;
            set
            {
                _graphicsFormatDrawing = value;
                OnPropertyChanged(nameof(GraphicsFormatDrawing));
            }
        }

        /// <summary>
        /// Selecting a format rebuilds the bit list each time the value actually changes.
        /// </summary>
        public string SelectedGraphicsFormatDrawing
        {
            get => _selectedGraphicsFormatDrawing;
            set
            {
                // Returns early when the value is unchanged, so reselecting the same format does
                // not rebuild the bit list.
                if (!SetProperty(ref _selectedGraphicsFormatDrawing, value))
                {
                    return;
                }

                // GIF output only offers 8 bits and forces the selection to "8". Every other
                // format offers both 8 and 24 bits and keeps the current selection.
                if (string.Equals(value, "gif", StringComparison.OrdinalIgnoreCase))
                {
                    BitsDrawing = new List<string> { "8" };
                    SelectedBitDrawing = "8";
                }
                else
                {
                    BitsDrawing = new List<string> { "8", "24" };
                }
            }
        }

        /// <summary>
        /// A plain auto property with no notification, set once in SettingsExportConstructor. The
        /// view binds Item1 as the value and Item2 as the label.
        /// </summary>
        public List<Tuple<string, string>> SupersamplingAlgorithms { get; set; }

        /// <summary>
        /// The list of bit choices. It is replaced whenever the selected format changes.
        /// </summary>
        public List<string> BitsDrawing
        {
            get => _bitsDrawing;
            set
            {
                _bitsDrawing = value;
                OnPropertyChanged(nameof(BitsDrawing));
            }
        }

        /// <summary>
        /// Every assignment, including one from the format setter, can reset the drawing algorithm.
        /// </summary>
        public string SelectedBitDrawing
        {
            get => _selectedBitDrawing;
            set
            {
                // The backing field is assigned before the algorithm reset runs, and there is no
                // equality check, so every assignment raises a change notification.
                // SupersamplingAlgorithms must already be set, because First() throws on a null or
                // empty list.
                _selectedBitDrawing = value;

                // The comparison is ordinal. For example, "8" resets the algorithm to the Item1 of
                // the first pair, while "24" leaves it as it is.
                if (!string.Equals(value, "24"))
                {
                    // Any bit depth other than "24" forces the first algorithm in
                    // SupersamplingAlgorithms. That is the entry at index 0 after the swap in
                    // SettingsExportConstructor, so reordering that list changes the forced
                    // choice.
                    SelectedSSAlgorithm = SupersamplingAlgorithms.First().Item1;
                }

                OnPropertyChanged(nameof(SelectedBitDrawing));
            }
        }

        #endregion Drawing-Export

        #region Stamp-Export

        /// <summary>
        /// Backed by _exportStampsOnSaveUi and notifies only on change.
        /// </summary>
        public bool ExportStampsOnSave
        {
            get => _exportStampsOnSaveUi;
            set
            {
                if (_exportStampsOnSaveUi.Equals(value))
                {
                    return;
                }

                _exportStampsOnSaveUi = value;
                OnPropertyChanged(nameof(ExportStampsOnSave));
            }
        }

        /// <summary>
        /// This uses SetProperty, unlike the hand-written equality check in WidthDrawing.
        /// </summary>
        public uint WidthStamps
        {
            get => _widthStamps;
            set => SetProperty(ref _widthStamps, value);
        }

        public uint HeightStamps
        {
            get => _heightStamps;
            set => SetProperty(ref _heightStamps, value);
        }

        /// <summary>
        /// Set once in SettingsExportConstructor.
        /// </summary>
        public List<string> GraphicsFormatStamps
        {
            get => _graphicsFormatStamps;
            set => SetProperty(ref _graphicsFormatStamps, value);
        }
        public string StampExportFilenamePattern
        {
            get => _stampExportFilenamePattern;
            set => SetProperty(ref _stampExportFilenamePattern, value);
        }
        /// <summary>
        /// Holds an enum member name from SupersamplingAlgorithms Item1. The bit and factor setters
        /// overwrite it.
        /// </summary>
        public string SelectedSSAlgorithm
        {
            get => _selectedSsAlgorithm;
            set => SetProperty(ref _selectedSsAlgorithm, value);
        }

        public string SelectedSSAlgorithmStamps
        {
            get => _selectedSsAlgorithmStamps;
            set => SetProperty(ref _selectedSsAlgorithmStamps, value);
        }

        /// <summary>
        /// The result of SetProperty is ignored, so the reset check runs even when the value is
        /// unchanged.
        /// </summary>
        public double SupersamplingFactor
        {
            get => _supersamplingFactor;
            set
            {
                SetProperty(ref _supersamplingFactor, value);
                // Only an exact 1.0 matches. For example, 2.0 keeps the chosen algorithm and 1.0
                // resets it.
                if (value.Equals(1.0))
                {
                    // A factor of exactly 1.0 resets the algorithm to the first entry. The
                    // null-conditionals matter here because this setter can run while
                    // SupersamplingAlgorithms is still unset.
                    SelectedSSAlgorithm = SupersamplingAlgorithms?.FirstOrDefault()?.Item1;
                }
            }
        }

        /// <summary>
        /// The stamp counterpart of SupersamplingFactor, with the same exact-1.0 check.
        /// </summary>
        public double SupersamplingFactorStamps
        {
            get => _supersamplingFactorStamps;
            set
            {
                SetProperty(ref _supersamplingFactorStamps, value);
                if (value.Equals(1.0))
                {
                    // A stamp factor of exactly 1.0 resets the stamp algorithm to the first entry.
                    // It is null-tolerant for the same reason as the drawing factor.
                    SelectedSSAlgorithmStamps = SupersamplingAlgorithms?.FirstOrDefault()?.Item1;
                }
            }
        }

        /// <summary>
        /// This mirrors the drawing format setter and rebuilds BitsStamps only when the value
        /// changes.
        /// </summary>
        public string SelectedGraphicsFormatStamps
        {
            get => _selectedGraphicsFormatStamps;
            set
            {
                if (!SetProperty(ref _selectedGraphicsFormatStamps, value))
                {
                    return;
                }

                // GIF only offers 8 bits for stamps as well. Every other format offers 8 and 24.
                if (string.Equals(value, "gif", StringComparison.OrdinalIgnoreCase))
                {
                    BitsStamps = new List<string> { "8" };
                    SelectedBitStamps = "8";
                }
                else
                {
                    BitsStamps = new List<string> { "8", "24" };
                }
            }
        }

        /// <summary>
        /// Replaced whenever the stamp format changes, and notifies on each assignment.
        /// </summary>
        public List<string> BitsStamps
        {
            get => _bitsStamps;
            set
            {
                _bitsStamps = value;
                OnPropertyChanged(nameof(BitsStamps));
            }
        }

        /// <summary>
        /// Called by the stamp format setter with "8" for GIF, which also resets the stamp
        /// algorithm.
        /// </summary>
        public string SelectedBitStamps
        {
            get => _selectedBitStamps;
            set
            {
                // The field is assigned before the algorithm reset and there is no equality check,
                // so every assignment raises a change notification. SupersamplingAlgorithms must
                // already be set.
                _selectedBitStamps = value;

                if (!string.Equals(value, "24"))
                {
                    // Same rule as the drawing export: any bit depth other than "24" resets the
                    // stamp algorithm to the first list entry.
                    SelectedSSAlgorithmStamps = SupersamplingAlgorithms.First().Item1;
                }

                OnPropertyChanged(nameof(SelectedBitStamps));
            }
        }

        /// <summary>
        /// Stored in the drawing ImageOptions at save.
        /// </summary>
        public RasterExportMode SelectedDrawingExportMode
        {
            get => _selectedDrawingExportMode;
            set => SetProperty(ref _selectedDrawingExportMode, value);
        }
        /// <summary>
        /// Stored in the stamp ImageOptions at save.
        /// </summary>
        public RasterExportMode SelectedStampsExportMode
        {
            get => _selectedStampsExportMode;
            set => SetProperty(ref _selectedStampsExportMode, value);
        }

        /// <summary>
        /// The command is created on first read and cached in its field. It can always run.
        /// </summary>
        public ICommand BrowseExcelReportsPathCommand => _browseExcelReportsPathCommand ??= new DirectCommand(BrowseExcelReportsFilePath, o => true);

        /// <summary>
        /// Also created on first read and cached. Its action checks the parameter string itself.
        /// </summary>
        public ICommand DefaultExcelReportsPathCommand => _defaultExcelReportsPathCommand ??= new DirectCommand(SetExcelReportsPathToDefault, o => true);

        /// <summary>
        /// Opens the folder dialog at the current report path, and takes the new path only when the
        /// dialog returns true.
        /// </summary>
        private void BrowseExcelReportsFilePath(object? obj)
        {
            FolderBrowserDialogSettings folderBrowserDialogSettings = new FolderBrowserDialogSettings
            {
                SelectedPath = ExcelReportsPath,
                Description = Localization.GetLocalizedStringFromResource("UIResources", "SetDefaultExcelFolder"),
            };
            bool? result = DialogService.ShowFolderBrowserDialog(folderBrowserDialogSettings);
            if (result != null && result.Value)
            {
                ExcelReportsPath = folderBrowserDialogSettings.SelectedPath;
            }
        }

        /// <summary>
        /// A parameter that is not a string, or any other string, leaves the path unchanged.
        /// </summary>
        private void SetExcelReportsPathToDefault(object? obj)
        {
            // Only acts on the parameter "ExcelReportsPath", matched case-insensitively.
            if (!((obj is string folderString) && folderString.Equals("ExcelReportsPath", StringComparison.OrdinalIgnoreCase)))
            {
                return;
            }

            // The default is an ExcelReports folder under the directory returned by
            // SettingsManager.GetConfigDir.
            ExcelReportsPath = Path.Combine(SettingsManager.GetConfigDir(), "ExcelReports");
        }

        #endregion Stamp-Export

        #endregion Export-Tab

        #region Start-Tab

        /// <summary>
        /// Holds the stored adapter number. SelectedGraphicsAdapter shifts it for the list index.
        /// </summary>
        public int GraphicsAdapter
        {
            get => _graphicsAdapter;
            set => SetProperty(ref _graphicsAdapter, value);
        }

        public int SelectedGraphicsAdapter
        {
            // The UI index is offset by one from the stored adapter number. For example, UI index
            // 0 becomes stored value -1, and UI index 2 becomes stored value 1.
            get => GraphicsAdapter + 1;
            // The write goes through GraphicsAdapter, so its SetProperty raises the notification.
            set => GraphicsAdapter = value - 1;
        }

        public bool UseMipmappingForPaletteImages
        {
            get => _useMipmappingForPaletteImages;
            set => SetProperty(ref _useMipmappingForPaletteImages, value);
        }

        /// <summary>
        /// Every assignment also re-notifies MultisamplingEnabled, because that value is derived
        /// from this level.
        /// </summary>
        public int MultisamplingLevel
        {
            get => _multisamplingLevel;
            set
            {
                SetProperty(ref _multisamplingLevel, value);
                // Remembers the last non-zero level so that turning multisampling off and back on
                // restores it. The initial value is 16.
                if (value > 0)
                {
                    _lastMultisamplingValue = value;
                }

                // Raised even when the level is unchanged, because the ignored SetProperty result
                // does not stop this line.
                OnPropertyChanged(nameof(MultisamplingEnabled));
            }
        }

        /// <summary>
        /// Starts at 16 and is updated by each level above 0. A level of 0 never overwrites it.
        /// </summary>
        private int _lastMultisamplingValue = 16;

        /// <summary>
        /// The list holds only levels that are turned on. Level 0, meaning off, is set through
        /// MultisamplingEnabled.
        /// </summary>
        public IEnumerable<int> MultisamplingLevels => new[] { 1, 2, 4, 8, 16, };

        /// <summary>
        /// For example, with a remembered level of 8, turning this off stores 0, and turning it on
        /// again stores 8.
        /// </summary>
        public bool MultisamplingEnabled
        {
            // Reports disabled without the pro option even when a level is stored.
            get => MultisamplingLevel > 0 && HasProOption;
            // Off is stored as level 0, and on restores the remembered level.
            set => MultisamplingLevel = value ? _lastMultisamplingValue : 0;
        }

        /// <summary>
        /// Stored as RenderTypeEnum at save.
        /// </summary>
        public RenderTypeEnum RenderType
        {
            get => _renderType;
            set => SetProperty(ref _renderType, value);
        }

        /// <summary>
        /// Builds a new array, with fresh localized labels, on every read. Incidence holds the
        /// enum's integer value.
        /// </summary>
        public IEnumerable<TranslatedItem> RenderModes => new[]
        {
            new TranslatedItem { Incidence = (int)RenderModeEnum.Standard, Name = RenderModeEnum.Standard.ToString(), Localized = Localization.GetLocalizedStringFromResource("SettingsMenu", "RenderModeSimple") },
            new TranslatedItem { Incidence = (int)RenderModeEnum.Advanced, Name = RenderModeEnum.Advanced.ToString(), Localized = Localization.GetLocalizedStringFromResource("SettingsMenu", "RenderModeAdvanced") },
        };

        /// <summary>
        /// Set only inside Initialize.
        /// </summary>
        public ICollection<string> GraphicsAdapters { get; private set; }

        #endregion Start-Tab

        #region Stamp-Tab

        /// <summary>
        /// Merged Characteristic -Overview: Number Options
        /// </summary>
        public NumberOptionEnum MergedCharacteristicNumber
        {
            // Stored at save without conversion.
            get => _mergedCharacteristicNumber;
            set => SetProperty(ref _mergedCharacteristicNumber, value);
        }

        /// <summary>
        /// The limits are not enforced here. Validation decides whether OK and Apply are allowed.
        /// </summary>
        public int StartValue
        {
            get => _startValue;
            // Start and increment revalidate the whole dialog on change. Their limits are exposed
            // as MinStart/MaxStart and MinIncrement/MaxIncrement.
            set => SetPropertyAndValidateAllProperties(ref _startValue, value);
        }

        /// <summary>
        /// Starts at 1 from its field initializer until SettingsStampConstructor loads the stored
        /// value.
        /// </summary>
        public int IncrementStep
        {
            get => _incrementStep;
            set => SetPropertyAndValidateAllProperties(ref _incrementStep, value);
        }

        /// <summary>
        /// A value of 0 is the off state, which UseMinimumStampNumberDigits reads.
        /// </summary>
        public int MinimumStampNumberDigits
        {
            get => _minimumStampNumberDigits;
            set => SetProperty(ref _minimumStampNumberDigits, value);
        }

        /// <summary>
        /// Unlike the decimal-places toggle, both branches go through the MinimumStampNumberDigits
        /// setter.
        /// </summary>
        public bool UseMinimumStampNumberDigits
        {
            get => MinimumStampNumberDigits > 0;
            set
            {
                // Enabling the toggle from 0 defaults it to 3 digits. Disabling it stores 0, which
                // means no minimum.
                if (value && MinimumStampNumberDigits == 0)
                {
                    // For example, a stored 0 with the toggle turned on becomes 3. Turning it on
                    // while the value is 5 keeps 5.
                    MinimumStampNumberDigits = 3;
                }
                else if (!value)
                {
                    MinimumStampNumberDigits = 0;
                }

                // Raised on every set, even when the value does not change.
                OnPropertyChanged(nameof(UseMinimumStampNumberDigits));
            }
        }

        public bool AutomaticTransfer
        {
            get => _automaticTransfer;
            set => SetProperty(ref _automaticTransfer, value);
        }

        /// <summary>
        /// The backup count is stored without clamping.
        /// </summary>
        public int ProjectBackupCount
        {
            get => _projectBackupCount;
            set => SetProperty(ref _projectBackupCount, value);
        }

        public int ProjectBackupInterval
        {
            get => _projectBackupInterval;
            set => SetProperty(ref _projectBackupInterval, value);
        }

        public bool ProjectBackupEnabled
        {
            get => _projectBackupEnabled;
            set => SetProperty(ref _projectBackupEnabled, value);
        }

        /// <summary>
        /// Color palette
        /// </summary>
        public Color[]? ColorPalette
        {
            // The result depends only on the selection and the two colour fields. No array is
            // stored in this class.
            get
            {
                // Default returns the shared constant palette, while Custom builds a two-colour
                // array from the add and remove colours. Any other selection throws.
                return _paletteSelection switch
                {
                    PaletteSelection.Default => ApplicationSettingMenuConstants.ColorPaletteRedGreen,
                    PaletteSelection.Custom => new[] { CompareColorAdd, CompareColorRemove },
                    _ => throw new InvalidOperationException()
                };
            }
            // Called once from SettingsStampConstructor with the stored palette.
            set
            {
                // A value with the same elements as the default palette switches to Default and
                // resets the custom pickers to fixed colours. Any other value must have at least
                // two entries, and a null value throws.
                if ((value!).ContainsSameElementsAs(ApplicationSettingMenuConstants.ColorPaletteRedGreen))
                {
                    // The selection is set before the colours, so a later switch to Custom starts
                    // from these fixed colours.
                    ColorPaletteSelection = PaletteSelection.Default;
                    CompareColorAdd = Color.FromRgb(253, 231, 37);
                    CompareColorRemove = Color.FromRgb(68, 1, 84);
                }
                else
                {
                    ColorPaletteSelection = PaletteSelection.Custom;
                    // Entry 0 becomes the Add colour and entry 1 the Remove colour. Any entries
                    // after the first two are dropped.
                    CompareColorAdd = value[0];
                    CompareColorRemove = value[1];
                }
            }
        }

        /// <summary>
        /// Exposes the constant palette for binding.
        /// </summary>
        public Color[] ColorPaletteRedGreen => ApplicationSettingMenuConstants.ColorPaletteRedGreen;

        /// <summary>
        /// Switching this alone does not change the colours. The getter of ColorPalette reads this
        /// value.
        /// </summary>
        public PaletteSelection ColorPaletteSelection
        {
            get => _paletteSelection;
            set => SetProperty(ref _paletteSelection, value);
        }

        /// <summary>
        /// Used only when the selection is Custom, where it becomes palette entry 0.
        /// </summary>
        public Color CompareColorAdd
        {
            get => _compareColorAdd;
            set => SetProperty(ref _compareColorAdd, value);
        }

        /// <summary>
        /// Becomes palette entry 1 when the selection is Custom.
        /// </summary>
        public Color CompareColorRemove
        {
            get => _compareColorRemove;
            set => SetProperty(ref _compareColorRemove, value);
        }

        /// <summary>
        /// A plain auto property with no change notification. It is loaded and saved as it is.
        /// </summary>
        public RedGreenVisualization CompareVisualization { get; set; }

        /// <summary>
        /// Default makes ColorPalette return the shared constant palette. Custom makes it return
        /// the two colours the user picked.
        /// </summary>
        public enum PaletteSelection
        {
            Default,
            Custom,
        }

        #endregion Stamp-Tab
    }
}
