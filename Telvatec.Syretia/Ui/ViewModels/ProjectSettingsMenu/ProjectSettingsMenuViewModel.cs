/*
 * Backs the dialog that edits one project's settings: tolerance tables for length, roundness and
 * angle, plus characteristic tags, special categories and stamp templates held in three child view
 * models. The constructor hooks the children's validation into this model's own validation, links
 * the stamp-template and category children to each other, and builds the three tolerance-table
 * view models from the project's current values. The OK, Apply, Export and Set-as-default commands
 * all go through ApplyChangesInternal, which saves everything and shows an exception dialog on
 * failure. Export then writes three JSON files to a chosen folder, and Set-as-default writes the
 * same data to the settings manager as defaults. OK and Cancel close the dialog by raising
 * ResultDialogClosedEvent with true or false.
 */
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.CrossCutting.Settings;
using Telvatec.Syretia.Logic;
using Telvatec.Syretia.Logic.Events;
using Telvatec.Syretia.Logic.ToleranceTableService.Contract;
using Telvatec.Syretia.Ui.Interactivity.Contract;
using Telvatec.Syretia.Ui.SharedViewModels;
using Telvatec.Syretia.Ui.ViewModels.BaseClasses;
using Telvatec.Syretia.Ui.ViewModels.Validators;
using Newtonsoft.Json;
using System;
using System.Windows;
using System.Windows.Input;

namespace Telvatec.Syretia.Ui.ViewModels.ProjectSettingsMenu
{
    public class ProjectSettingsMenuViewModel : ValidationViewModelBase, IResultDialog
    {
        #region Data members
        private readonly ILocalization _localization;
        private readonly ILogging _logger;
        private readonly IDialogService _dialogService;
        private readonly ISettingsManager _settingsManager;
        private readonly Project _project;
        private readonly IViewModelFactory _viewModelFactory;
        private readonly IProjectLogic _projectLogic;
        private readonly IStampTemplateLogic _stampTemplateLogic;
        private readonly ISpecialCategoryLogic _specialCategoryLogic;
        private readonly ICharacteristicTagLogic _characteristicTagLogic;
        /// <summary>
        /// Built in the constructor from the localization service and run against this view model
        /// in ValidateAllProperties.
        /// </summary>
        private readonly ProjectSettingsMenuValidator _projectSettingsMenuValidator;
        /// <summary>
        /// Filled lazily by the CancelCommand getter.
        /// </summary>
        private ICommand _cancelCommand;
        #endregion

        #region Constructors
        /// <summary>
        /// Every dependency is required; a null argument throws ArgumentNullException before any
        /// event is wired.
        /// </summary>
        public ProjectSettingsMenuViewModel(ILogging logger, ILocalization localization, IDialogService dialogService, ISettingsManager settingsManager, IProjectLogic projectLogic, Project project, IViewModelFactory viewModelFactory, IStampTemplateLogic stampTemplateLogic, ICharacteristicTagLogic characteristicTagLogic, ISpecialCategoryLogic specialCategoryLogic, CharacteristicTagsSettingsItemViewModel characteristicTagsSettingsItemViewModel, CategorySettingsItemViewModel categorySettingsItemViewModel, StampTemplateSettingsItemViewModel stampTemplateSettingsItemViewModel)
        {
            _settingsManager = settingsManager ?? throw new ArgumentNullException(nameof(settingsManager));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _localization = localization ?? throw new ArgumentNullException(nameof(localization));
            _dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
            _projectLogic = projectLogic ?? throw new ArgumentNullException(nameof(projectLogic));
            _project = project ?? throw new ArgumentNullException(nameof(project));
            _viewModelFactory = viewModelFactory ?? throw new ArgumentNullException(nameof(viewModelFactory));
            _characteristicTagLogic = characteristicTagLogic ?? throw new ArgumentNullException(nameof(characteristicTagLogic));
            _stampTemplateLogic = stampTemplateLogic ?? throw new ArgumentNullException(nameof(stampTemplateLogic));
            _specialCategoryLogic = specialCategoryLogic ?? throw new ArgumentNullException(nameof(specialCategoryLogic));
            _projectSettingsMenuValidator = new ProjectSettingsMenuValidator(_localization);
            CharacteristicTagsSettingsItemViewModel = characteristicTagsSettingsItemViewModel ?? throw new ArgumentNullException(nameof(characteristicTagsSettingsItemViewModel));
            CategorySettingsItemViewModel = categorySettingsItemViewModel ?? throw new ArgumentNullException(nameof(categorySettingsItemViewModel));
            StampTemplateSettingsItemViewModel = stampTemplateSettingsItemViewModel ?? throw new ArgumentNullException(nameof(stampTemplateSettingsItemViewModel));
            // Any change in a child's validation re-runs validation here, so the commands'
            // HasErrors checks see errors from all three children. DisposeManaged removes these
            // handlers again.
            CharacteristicTagsSettingsItemViewModel.ValidationChanged += OnValidationChanged;
            CategorySettingsItemViewModel.ValidationChanged += OnValidationChanged;
            StampTemplateSettingsItemViewModel.ValidationChanged += OnValidationChanged;
            // The stamp-template and category children each get a reference to the other, since
            // their saving is interleaved in ApplyChangesInternal.
            StampTemplateSettingsItemViewModel.CategoryItemViewModel = CategorySettingsItemViewModel;
            CategorySettingsItemViewModel.StampTemplatesSettingsViewModel = StampTemplateSettingsItemViewModel;
            // The CanExecute predicates block OK, Apply and Export while HasErrors is true;
            // Set-as-default additionally needs administrative rights.
            OkCommand = new DirectCommand(ApplyChangesAndClose, obj => !HasErrors);
            ApplyCommand = new DirectCommand(ApplyChanges, obj => !HasErrors);
            ExportCommand = new DirectCommand(Export, obj => !HasErrors);
            SetAsDefaultCommand = new DirectCommand(SetAsDefault, obj => !HasErrors && HasAdministrativeRights);

            // Must run after _project and _viewModelFactory are assigned, because it reads both.
            ToleranceTableSettingsMenuViewModelConstructor();
        }
        #endregion
        #region Properties
        public CharacteristicTagsSettingsItemViewModel CharacteristicTagsSettingsItemViewModel { get; }
        public CategorySettingsItemViewModel CategorySettingsItemViewModel { get; }
        public StampTemplateSettingsItemViewModel StampTemplateSettingsItemViewModel { get; }
        /// <summary>
        /// Looked up from the localization resources on every read.
        /// </summary>
        public string DialogTitle => _localization.GetLocalizedStringFromResource("UIResources", "ProjectSettingsMenuWindowTitle");
        public Point TopLeft { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public bool HasAdministrativeRights => _settingsManager.UserHasAdministrativeRights;
        public ICommand OkCommand { get; }
        public ICommand ApplyCommand { get; }
        public ICommand SetAsDefaultCommand { get; }
        public ICommand ExportCommand { get; }
        /// <summary>
        /// Created on first read and reused afterwards; it has no CanExecute predicate, so Cancel
        /// is never blocked by validation errors.
        /// </summary>
        public ICommand CancelCommand => _cancelCommand ?? (_cancelCommand = new DirectCommand(DiscardChangesAndClose));
        #endregion

        #region Events
        /// <summary>
        /// Carries true when the dialog closes after a successful apply and false when it closes
        /// through Cancel.
        /// </summary>
        public event EventHandler<ResultDialogClosedEventArgs> ResultDialogClosedEvent;
        #endregion

        #region Methods
        /// <summary>
        /// Stores this dialog's own validator result before the base class runs its property
        /// validation.
        /// </summary>
        public override void ValidateAllProperties()
        {
            ValidationResult = _projectSettingsMenuValidator?.Validate(this);
            base.ValidateAllProperties();
        }
        /// <summary>
        /// Removes the handlers added in the constructor so the child view models no longer hold
        /// delegates pointing at this instance.
        /// </summary>
        protected override void DisposeManaged()
        {
            CharacteristicTagsSettingsItemViewModel.ValidationChanged -= OnValidationChanged;
            CategorySettingsItemViewModel.ValidationChanged -= OnValidationChanged;
            StampTemplateSettingsItemViewModel.ValidationChanged -= OnValidationChanged;
            base.DisposeManaged();
        }
        /// <summary>
        /// The dialog stays open when applying fails; the close event is raised only after a
        /// successful save.
        /// </summary>
        private void ApplyChangesAndClose(object param)
        {
            _logger.Trace(nameof(ApplyChangesAndClose));
            if (ApplyChangesInternal() == false)
            {
                return;
            }
            var resultDialogClosedEventArgs = new ResultDialogClosedEventArgs(true);
            ResultDialogClosedEvent?.Invoke(this, resultDialogClosedEventArgs);
        }
        /// <summary>
        /// The result is ignored because a failure has already been shown in an exception dialog.
        /// </summary>
        private void ApplyChanges(object param)
        {
            _logger.Trace(nameof(ApplyChanges));
            ApplyChangesInternal();
        }
        /// <summary>
        /// Saves in a fixed order: tolerance choices into _project, characteristic tags, the first
        /// stamp-template phase, categories, the second stamp-template phase, and finally the
        /// project itself, so Update receives the tolerance values set in the first step. An
        /// exception stops the remaining steps, while steps already done stay saved; it is shown to
        /// the user and the method returns false.
        /// </summary>
        private bool ApplyChangesInternal()
        {
            _logger.Trace(nameof(ApplyChangesInternal));
            try
            {
                ApplyToleranceTableSettings();
                CharacteristicTagsSettingsItemViewModel.SaveSettings();
                var arePreChangesDone = StampTemplateSettingsItemViewModel.SaveSettingsPre();
                CategorySettingsItemViewModel.SaveSettings();
                var arePostChangesDone = StampTemplateSettingsItemViewModel.SaveSettingsPost();
                // Either phase reporting changes is enough, so pre false and post true still
                // publishes the update event.
                if (arePreChangesDone || arePostChangesDone)
                {
                    PublishEvent(new StampTemplatesUpdateEvent());
                }
                // Save project describing data
                _projectLogic.Update(_project);
            }
            catch (Exception e)
            {
                _dialogService.ShowExceptionDialog(e);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Nothing is reverted here beyond what DiscardChanges does, which is only a trace entry.
        /// </summary>
        private void DiscardChangesAndClose(object param)
        {
            _logger.Trace(nameof(DiscardChangesAndClose));
            DiscardChanges();
            var resultDialogClosedEventArgs = new ResultDialogClosedEventArgs(false);
            ResultDialogClosedEvent?.Invoke(this, resultDialogClosedEventArgs);
        }
        private void DiscardChanges()
        {
            _logger.Trace(nameof(DiscardChanges));
        }
        /// <summary>
        /// Runs in order: confirm that changes will be applied, pick a folder, apply, then write
        /// the files. Cancelling either dialog returns before anything is saved.
        /// </summary>
        private void Export(object obj)
        {
            var resultConfirmation = _dialogService.ShowConfirmation(
                _localization.GetLocalizedStringFromResource("ProjectSettingsMenu", "ConfirmApplyBeforeExportProjectSettingsContent"),
                _localization.GetLocalizedStringFromResource("ProjectSettingsMenu", "ConfirmApplyBeforeExportProjectSettingsHeader"));
            if (resultConfirmation.Confirmed == false)
            {
                return;
            }
            // The folder dialog fills SelectedPath in these settings, which the file writes below
            // combine with fixed file names.
            var dialogSettings = new FolderBrowserDialogSettings();
            var resultDialog = _dialogService.ShowFolderBrowserDialog(dialogSettings);
            if (resultDialog == false)
            {
                return;
            }
            // Export aborts if saving fails, so the files always reflect applied settings.
            if (ApplyChangesInternal() == false)
            {
                return;
            }
            // File.WriteAllText replaces existing files of the same name; if one write throws,
            // files already written remain.
            try
            {
                System.IO.File.WriteAllText(System.IO.Path.Combine(dialogSettings.SelectedPath, "CharacteristicTags.json"), JsonConvert.SerializeObject(_characteristicTagLogic.Get(_project), Formatting.Indented));
                System.IO.File.WriteAllText(System.IO.Path.Combine(dialogSettings.SelectedPath, "SpecialCategories.json"), JsonConvert.SerializeObject(_specialCategoryLogic.GetList(_project.Id), Formatting.Indented));
                // Only the stamp templates need the color converter; the other two files use
                // default serialization with indentation.
                var stampTemplateSettings = new JsonSerializerSettings { Formatting = Formatting.Indented, Converters = new JsonConverter[] { new ColorJsonConverter() } };
                System.IO.File.WriteAllText(System.IO.Path.Combine(dialogSettings.SelectedPath, "StampTemplates.json"), JsonConvert.SerializeObject(_stampTemplateLogic.Get(_project.Id), stampTemplateSettings));
            }
            catch (Exception e)
            {
                _dialogService.ShowExceptionDialog(e);
            }
        }
        /// <summary>
        /// Admin rights are checked here as well as in the command's predicate, so a direct call
        /// without rights does nothing.
        /// </summary>
        private void SetAsDefault(object obj)
        {
            if (HasAdministrativeRights == false)
            {
                return;
            }
            // The header reuses the export confirmation's header key, while the content key is
            // specific to this action.
            var resultConfirmation = _dialogService.ShowConfirmation(
                _localization.GetLocalizedStringFromResource("ProjectSettingsMenu", "ConfirmApplyBeforeSetProjectSettingsAsDefaultContent"),
                _localization.GetLocalizedStringFromResource("ProjectSettingsMenu", "ConfirmApplyBeforeExportProjectSettingsHeader"));
            if (resultConfirmation.Confirmed == false)
            {
                return;
            }    
            try
            {
                if (ApplyChangesInternal() == false)
                {
                    return;
                }
                // Runs after ApplyChangesInternal, so it copies the tolerance values just written
                // into _project.
                SaveToleranceTableSettings();
                _settingsManager.WriteCharacteristicTags(_characteristicTagLogic.Get(_project));
                _settingsManager.WriteSpecialCategories(_specialCategoryLogic.GetList(_project.Id));
                _settingsManager.WriteStampTemplates(_stampTemplateLogic.Get(_project.Id));
            }
            catch (Exception e)
            {
                _dialogService.ShowExceptionDialog(e);
            }
        }
        /// <summary>
        /// Copies the project's tolerance tables and columns into the default settings; the table
        /// values are taken through their Value property.
        /// </summary>
        private void SaveToleranceTableSettings()
        {
            _settingsManager.Settings.DefaultLengthToleranceTable.Value = _project.LengthTable.Value;
            _settingsManager.Settings.DefaultLengthToleranceTableColumn.Value = _project.LengthColumn;
            _settingsManager.Settings.DefaultRoundnessToleranceTable.Value = _project.RoundnessTable.Value;
            _settingsManager.Settings.DefaultRoundnessToleranceTableColumn.Value = _project.RoundnessColumn;
            _settingsManager.Settings.DefaultAngleToleranceTable.Value = _project.AngleTable.Value;
            _settingsManager.Settings.DefaultAngleToleranceTableColumn.Value = _project.AngleColumn;
        }
        #region Event handling
        /// <summary>
        /// Validates the child that raised the change first, then this model, so its aggregated
        /// errors include the child's new state.
        /// </summary>
        private void OnValidationChanged(ValidationViewModelBase validatedObject)
        {
            ValidateSubItems(validatedObject);
            ValidateAllProperties();
        }
        #endregion
        #endregion

        /// <summary>
        /// Creates one tolerance-table view model per group and preselects the project's stored
        /// table and column. Only the roundness table sets MakeTablesDependentOnSetting to false;
        /// the length and angle tables keep the factory's value.
        /// </summary>
        private void ToleranceTableSettingsMenuViewModelConstructor()
        {
            _logger.Trace(nameof(ToleranceTableSettingsMenuViewModelConstructor));
            LengthToleranceTable = _viewModelFactory.CreateToleranceTableViewModel();
            LengthToleranceTable.Group = ToleranceTableGroup.Length;
            LengthToleranceTable.SelectedTable = _project.LengthTable;
            LengthToleranceTable.SelectedColumn = _project.LengthColumn;
            RoundnessToleranceTable = _viewModelFactory.CreateToleranceTableViewModel();
            RoundnessToleranceTable.MakeTablesDependentOnSetting = false;
            RoundnessToleranceTable.Group = ToleranceTableGroup.Shape;
            RoundnessToleranceTable.SelectedTable = _project.RoundnessTable;
            RoundnessToleranceTable.SelectedColumn = _project.RoundnessColumn;
            AngleToleranceTable = _viewModelFactory.CreateToleranceTableViewModel();
            AngleToleranceTable.Group = ToleranceTableGroup.Angle;
            AngleToleranceTable.SelectedTable = _project.AngleTable;
            AngleToleranceTable.SelectedColumn = _project.AngleColumn;
        }
        /// <summary>
        /// Mirror of the constructor helper: writes each table view model's current selection back
        /// into _project.
        /// </summary>
        private void ApplyToleranceTableSettings()
        {
            _logger.Trace(nameof(ApplyToleranceTableSettings));
            _project.LengthTable = LengthToleranceTable.SelectedTable;
            _project.LengthColumn = LengthToleranceTable.SelectedColumn;
            _project.AngleTable = AngleToleranceTable.SelectedTable;
            _project.AngleColumn = AngleToleranceTable.SelectedColumn;
            _project.RoundnessTable = RoundnessToleranceTable.SelectedTable;
            _project.RoundnessColumn = RoundnessToleranceTable.SelectedColumn;
        }
        /// <summary>
        /// Assigned once by the constructor helper and not replaced afterwards.
        /// </summary>
        public ToleranceTableViewModel LengthToleranceTable { get; private set; }
        public ToleranceTableViewModel RoundnessToleranceTable { get; private set; }
        public ToleranceTableViewModel AngleToleranceTable { get; private set; }
    }
}
