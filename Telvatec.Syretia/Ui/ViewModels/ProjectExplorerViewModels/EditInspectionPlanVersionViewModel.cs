/*
 * A dialog view model that either creates a new inspection plan version in the active project or
 * edits the one passed to the constructor. Initialize fills the title, version, description and
 * attribute rows from that version, or from defaults when there is none, and lists the project's
 * other versions so their attributes can be copied in by the adopt command. Each edit of Title,
 * Version or Description re-runs the injected validator, and the apply command is enabled only
 * while no errors remain. Apply builds a fresh InspectionPlanVersion from the fields, passes it to
 * Add or Update and raises the closed event with true, while cancel raises it with false.
 * Initialize reads the injected properties, so it has to run after they are set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.CrossCutting.Settings;
using Telvatec.Syretia.Logic;
using Telvatec.Syretia.Logic.LicenseChecker.Contract;
using Telvatec.Syretia.Ui.Interactivity.Contract;
using Telvatec.Syretia.Ui.SharedViewModels;
using Telvatec.Syretia.Ui.ViewModels.BaseClasses;
using Telvatec.Syretia.Ui.ViewModels.Validators;
using Ninject;

namespace Telvatec.Syretia.Ui.ViewModels.ProjectExplorerViewModels
{
    public class EditInspectionPlanVersionViewModel : ValidationViewModelBase, IResultDialog
    {
        private string _title;
        private string _version;
        private string _description;

        private ICommand _cancelCommand;
        private ICommand _applyCommand;

        public ObservableCollection<InspectionPlanVersionAttributeViewModel> Attributes { get; set; } =
            new ObservableCollection<InspectionPlanVersionAttributeViewModel>();

        private ICommand _adoptAttributesCommand;

        /// <summary>
        /// A null argument puts the dialog in create mode, which is what IsNewTestPlanVersion
        /// tests.
        /// </summary>
        public EditInspectionPlanVersionViewModel(InspectionPlanVersion inspectionPlanVersion)
        {
            InspectionPlanVersion = inspectionPlanVersion;
        }

        public override void Initialize()
        {
            base.Initialize();

            var project = ProjectLogic.GetActive();

            // The title falls back from the edited version, to the title of the project's last
            // version, to a localized default text.
            Title = InspectionPlanVersion?.Title ??
                    InspectionPlanVersionLogic.Get(ProjectLogic.GetActive())?.LastOrDefault()?.Title ??
                    Localization.GetLocalizedStringFromResource("UIResources",
                        "NewInspectionPlanDialogTitleText");
            // This reads _title, so Title must be assigned first. When number changes are allowed,
            // the next free version is looked up for that title; otherwise null is passed instead
            // of the title.
            Version = InspectionPlanVersion?.Version ?? ((bool)SettingsManager.Settings.AllowTestPlanVersionsNumberChange ? InspectionPlanVersionLogic.GetNextFreeVersion(project,_title) : InspectionPlanVersionLogic.GetNextFreeVersion(project,null));
            Description = InspectionPlanVersion?.Description ?? string.Empty;
            var attributes = InspectionPlanVersionLogic.GetAttributes(InspectionPlanVersion);
            // Each attribute is wrapped by the factory into a row view model before it is added to
            // the bound collection.
            Attributes.AddRange(attributes.Select(ViewModelFactory.CreateInspectionPlanVersionAttributeViewModel)
                .ToArray());
            // The version being edited is left out so it cannot adopt its own attributes. In
            // create mode the Id is compared with null, which matches nothing, so every version
            // stays in the list.
            InspectionPlanVersions = InspectionPlanVersionLogic.Get(ProjectLogic.GetActive())
                .Where(i => !i.Id.Equals(InspectionPlanVersion?.Id)).ToList();
            // Preselects the newest entry. On an empty list this is null, which keeps the adopt
            // command disabled.
            SelectedInspectionPlanVersion = InspectionPlanVersions.LastOrDefault();
        }

        [Inject] public IInspectionPlanVersionLogic InspectionPlanVersionLogic { get; set; }
        [Inject] public ILocalization Localization { get; set; }
        [Inject] public ISettingsManager SettingsManager { get; set; }
        [Inject] public IProjectLogic ProjectLogic { get; set; }
        [Inject] public ILogging Logger { get; set; }

        [Inject] public ILicenseChecker LicenseChecker { get; set; }
        [Inject] public IViewModelFactory ViewModelFactory { get; set; }
        [Inject] public InspectionPlanVersionValidator InspectionPlanVersionValidator { get; set; }

        public InspectionPlanVersion InspectionPlanVersion { get; set; }
        public ICollection<InspectionPlanVersion> InspectionPlanVersions { get; set; }
        public InspectionPlanVersion SelectedInspectionPlanVersion { get; set; }

        public bool IsNewTestPlanVersion => InspectionPlanVersion == null;
        public bool IsProVersion => LicenseChecker.HasProOption;

        public string DialogTitle => Localization.GetLocalizedStringFromResource("UIResources",
            IsNewTestPlanVersion ? "NewInspectionPlanDialogTitle" : "EditInspectionPlanDialogTitle");

        public Point TopLeft { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }

        public string ApplyText => Localization.GetLocalizedStringFromResource("UIResources",
            IsNewTestPlanVersion ? "NewInspectionPlanDialogCreateButton" : @"BtnOK");

        public string Title
        {
            get => _title;
            set
            {
                // When the title really changes, Version is announced as well so its bindings
                // re-read it. The version value itself is not recomputed here.
                if (SetPropertyAndValidateAllProperties(ref _title, value))
                {
                    OnPropertyChanged(nameof(Version));
                } 
            }
        }

        public string Version
        {
            get => _version;
            set => SetPropertyAndValidateAllProperties(ref _version, value);
        }

        public string Description
        {
            get => _description;
            set => SetPropertyAndValidateAllProperties(ref _description, value);
        }

        public bool AllowTestPlanVersionsNumberChange => (bool)SettingsManager.Settings.AllowTestPlanVersionsNumberChange;


        public ICommand CancelCommand => _cancelCommand ?? (_cancelCommand = new DirectCommand(Cancel));

        /// <summary>
        /// The command is created on first access and cached. It can run only while HasErrors is
        /// false.
        /// </summary>
        public ICommand ApplyCommand => _applyCommand ?? (_applyCommand = new DirectCommand(Update, _ => !HasErrors));
        public ICommand AdoptAttributesCommand => _adoptAttributesCommand ?? (_adoptAttributesCommand = new DirectCommand(AdoptAttributes, _ => SelectedInspectionPlanVersion != null));

        public event EventHandler<ResultDialogClosedEventArgs> ResultDialogClosedEvent;

        public override void ValidateAllProperties()
        {
            // The validator's result and the aggregated messages are set before the base
            // implementation runs.
            ValidationResult = InspectionPlanVersionValidator.Validate(this);
            AggregatedErrorMessages = GetAggregatedErrorMessages(true);
            base.ValidateAllProperties();
        }

        private void Cancel(object parameter)
        {
            Logger.Trace();
            var resultDialogClosedEventArgs = new ResultDialogClosedEventArgs(false);
            ResultDialogClosedEvent?.Invoke(this, resultDialogClosedEventArgs);
        }

        private void Update(object parameter)
        {
            Logger.Trace();

            // A new object is built instead of changing InspectionPlanVersion. In create mode it
            // gets Guid.Empty as its Id, and only attribute rows whose Value passes NotNullAny are
            // kept.
            var newInspectionPlanVersion = new InspectionPlanVersion
            {
                Id = IsNewTestPlanVersion ? Guid.Empty : InspectionPlanVersion.Id,
                Title = Title,
                Version = Version,
                Description = Description,
                Attributes = Attributes?.Where(a => a.Attribute.Value.NotNullAny()).Select(vm => vm.Attribute).ToList()
            };

            if (IsNewTestPlanVersion)
            {
                // A new version is added to the active project, while an existing one is updated
                // through its Id.
                InspectionPlanVersionLogic.Add(newInspectionPlanVersion, ProjectLogic.GetActive());
            }
            else
            {
                InspectionPlanVersionLogic.Update(newInspectionPlanVersion);
            }

            var resultDialogClosedEventArgs = new ResultDialogClosedEventArgs(true);
            ResultDialogClosedEvent?.Invoke(this, resultDialogClosedEventArgs);
        }

        private void AdoptAttributes(object obj)
        {
            if (SelectedInspectionPlanVersion == null)
            {
                return;
            }

            // Adopting replaces every current row rather than merging with them.
            Attributes.Clear();
            var attributes = InspectionPlanVersionLogic.GetAttributes(SelectedInspectionPlanVersion).ToList();
            foreach (var attr in attributes)
            {
                // The adopted attributes are re-pointed at this version's Id, or at Guid.Empty
                // when the version is still being created.
                attr.InspectionPlanVersionId = InspectionPlanVersion?.Id ?? Guid.Empty;
            }
            
            Attributes.AddRange(attributes.Select(ViewModelFactory.CreateInspectionPlanVersionAttributeViewModel)
                .ToArray());
        }
    }
}
