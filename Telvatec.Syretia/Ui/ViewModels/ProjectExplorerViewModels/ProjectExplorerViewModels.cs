/*
 * Dialog view models for the project explorer. The first lists a document's comparable inspection
 * plan versions as expandable nodes and, once a version is chosen, closes and publishes a
 * StartCompareEvent. The second lets the user pick an inspection plan version and reports the
 * outcome only through ResultDialogClosedEvent, leaving its caller to close the dialog. The third
 * copies a Project's length, roundness and angle tolerance table and column choices into editable
 * sub-view-models, and writes them back to the project only on Save.
 */
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataClasses;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.CrossCutting.Settings;
using Telvatec.Syretia.Logic;
using Telvatec.Syretia.Ui.Interactivity.Contract;
using Telvatec.Syretia.Ui.SharedViewModels;
using Telvatec.Syretia.Ui.SharedViewModels.Factories;
using Telvatec.Syretia.Ui.ViewModels.BaseClasses;
using Telvatec.Syretia.Ui.ViewModels.Events;
using Telvatec.Syretia.Ui.ViewModels.ProjectExplorerViewModels;
using Ninject;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Telvatec.Syretia.Ui.ViewModels.ProjectExplorerViewModels
{
    /// <summary>
    /// Wraps one InspectionPlanVersion so the dialog tree can track whether its node is expanded.
    /// </summary>
    public class ExpandableTestPlan : Expandable<InspectionPlanVersion>
    {
        public ExpandableTestPlan(InspectionPlanVersion data)
                       : base(data)
        {
        }
    }

    public class SelectCompareDocumentVersionViewModel : DialogViewModel
    {
        ICommand _selectedCommand;
        ICommand _cancelCommand;
        DocumentVersion _selectedDocument;


        /// <summary>
        /// Builds one node per version in InspectionPlanVersionsForComparison order and expands
        /// only the last. An empty source leaves nothing expanded, and a null targetDocument throws
        /// NullReferenceException on the first access.
        /// </summary>
        public SelectCompareDocumentVersionViewModel(DocumentViewModel targetDocument)
        {
            TargetDocument = targetDocument;
            // ToList fixes the node list at construction, so later changes to the source sequence
            // are not shown.
            TestPlans = TargetDocument.InspectionPlanVersionsForComparison.Select(i => new ExpandableTestPlan(i)).ToList();

            var lastTestPlan = TestPlans.LastOrDefault();
            if (lastTestPlan != null)
                lastTestPlan.IsExpanded = true;
        }

        /// <summary>
        /// Ninject sets these [Inject] properties after the constructor runs, so the constructor
        /// must not use them; DialogTitle and ExecuteSelectCommand read them later.
        /// </summary>
        [Inject]
        public IDocumentVersionLogic DocumentVersionLogic { get; set; }

        [Inject]
        public ILocalization Localization { get; set; }

        [Inject]
        public ILogging Logger { get; set; }

        [Inject]
        public ISettingsManager SettingsManager { get; set; }

        [Inject]
        public IProjectLogic ProjectLogic { get; set; }

        public override string DialogTitle
        {
            get { return Localization.GetLocalizedStringFromResource("UIResources", "CompareDialogTitle");}
        }

        public DocumentViewModel TargetDocument { get; }

        public ICollection<ExpandableTestPlan> TestPlans { get; }

        public DocumentVersion SelectedDocument
        {
            get { return _selectedDocument; }
            set { this.SetProperty(ref _selectedDocument, value); }
        }

        /// <summary>
        /// Created on first access and cached; it can execute only while SelectedDocument is not
        /// null.
        /// </summary>
        public ICommand SelectCommand
        {
            get
            {
                if (_selectedCommand == null)
                    _selectedCommand = new DirectCommand(ExecuteSelectCommand, CanExecuteSelectCommand);

                return _selectedCommand;
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                if (_cancelCommand == null)
                    _cancelCommand = new DirectCommand(Cancel, null);

                return _cancelCommand;
            }
        }

        private bool CanExecuteSelectCommand(object a)
        {
            return SelectedDocument != null;
        }

        /// <summary>
        /// Dereferences SelectedDocument and its InspectionPlanVersion, so it relies on
        /// CanExecuteSelectCommand; calling it directly with nothing selected throws
        /// NullReferenceException.
        /// </summary>
        private void ExecuteSelectCommand(object obj)
        {
            Logger.Trace("ExecuteSelectCommand");
            Logger.Info("Start compare from " + SelectedDocument.Title + " (" + SelectedDocument.InspectionPlanVersion.Version + ") to " + TargetDocument.Document.Title + " (" + TargetDocument.Document.InspectionPlanVersion.Version + ") ");

            // The dialog is closed with a positive result before the comparison is started.
            CloseResultDialog(true);

            // The lambda reads SelectedDocument when BeginRun invokes it, not when it is queued,
            // and passes TargetDocument.Document as the target.
            Telvatec.Syretia.Logic.Commander.BeginRun(() => PublishEvent(new StartCompareEvent(SelectedDocument, TargetDocument.Document)));
        }

        /// <summary>
        /// Closes with a negative result and publishes no event.
        /// </summary>
        private void Cancel(object obj)
        {
            CloseResultDialog(false);
        }
    }

    /// <summary>
    /// This dialog never closes itself; it raises ResultDialogClosedEvent with true on Select and
    /// false on Cancel.
    /// </summary>
    public class SelectInspectionPlanViewModel : ViewModel
    {
        private readonly ILocalization _localization;
        private string _filePath;
        private ObservableCollection<InspectionPlanVersion> _inspectionPlanVersions;
        private InspectionPlanVersion _selectedInspectionPlanVersion;
        private ICommand _addInspectionPlanCommand;
        private ICommand _selectedCommand;
        private ICommand _cancelCommand;

        public SelectInspectionPlanViewModel(ILocalization localization)
        {
            _localization = localization;
        }

        public event EventHandler<ResultDialogClosedEventArgs> ResultDialogClosedEvent;

        public string DialogTitle
        {
            get { return _localization.GetLocalizedStringFromResource("UIResources", "SelectInspectionPlanDialogTitle"); }
        }

        /// <summary>
        /// Also raises a change notification for FileName, because FileName is derived from the
        /// path.
        /// </summary>
        public string FilePath
        {
            get { return _filePath; }
            set
            {
                _filePath = value;
                OnPropertyChanged(nameof(FilePath));
                OnPropertyChanged(nameof(FileName));
            }
        }

        /// <summary>
        /// Path.GetFileName keeps only the last path segment, so "C:\plans\a.xml" gives "a.xml",
        /// and a null path gives null.
        /// </summary>
        public string FileName
        {
            get { return Path.GetFileName(_filePath); }
        }

        public ObservableCollection<InspectionPlanVersion> InspectionPlanVersions
        {
            get { return _inspectionPlanVersions; }
            set
            {
                _inspectionPlanVersions = value;
                OnPropertyChanged(nameof(InspectionPlanVersions));
            }
        }

        public InspectionPlanVersion SelectedInspectionPlanVersion
        {
            get { return _selectedInspectionPlanVersion; }
            set
            {
                _selectedInspectionPlanVersion = value;
                OnPropertyChanged(nameof(SelectedInspectionPlanVersion));
            }
        }

        public ICommand AddInspectionPlanCommand
        {
            get
            {
                if (_addInspectionPlanCommand == null)
                    _addInspectionPlanCommand = new RelayCommand(AddInspectionPlan, null);

                return _addInspectionPlanCommand;
            }
        }

        private void AddInspectionPlan(object parameter)
        {
        }

        public ICommand SelectCommand
        {
            get
            {
                if (_selectedCommand == null)
                    _selectedCommand = new RelayCommand(ExecuteSelectCommand, CanExecuteSelectCommand);

                return _selectedCommand;
            }
        }

        /// <summary>
        /// Select stays disabled until a version is chosen.
        /// </summary>
        private bool CanExecuteSelectCommand(object obj)
        {
            return SelectedInspectionPlanVersion != null;
        }

        private void ExecuteSelectCommand(object obj)
        {
            // Only the result flag is passed; a listener reads the chosen version from
            // SelectedInspectionPlanVersion. The ?. skips the call when there are no subscribers.
            ResultDialogClosedEvent?.Invoke(this, new ResultDialogClosedEventArgs(true));
        }


        public ICommand CancelCommand
        {
            get
            {
                if (_cancelCommand == null)
                    _cancelCommand = new DirectCommand(Cancel, null);

                return _cancelCommand;
            }
        }

        private void Cancel(object obj)
        {
            ResultDialogClosedEvent?.Invoke(this, new ResultDialogClosedEventArgs(false));
        }
    }

    /// <summary>
    /// Edits a copy of the project's tolerance table choices, so the Project changes only when Save
    /// runs.
    /// </summary>
    public class SelectToleranceTablesViewModel : ViewModel
    {
        private readonly Project _project;
        private ICommand _saveCommand;
        private ICommand _cancelCommand;

        /// <summary>
        /// The title is resolved once here. Each of the three sub-view-models receives its Group,
        /// then the project's table, then its column.
        /// </summary>
        public SelectToleranceTablesViewModel(
                            ILocalization localization,
                            IViewModelFactory viewModelFactory,
                            Project project)
        {
            _project = project;

            DialogTitle = localization.GetLocalizedStringFromResource("UIResources", "SelectToleranceTablesDialogTitle");

            LengthToleranceTable = viewModelFactory.CreateToleranceTableViewModel();
            LengthToleranceTable.Group = Logic.ToleranceTableService.Contract.ToleranceTableGroup.LengthMeasurements;
            LengthToleranceTable.SelectedTable = project.LengthTable;
            LengthToleranceTable.SelectedColumn = project.LengthColumn;

            RoundnessToleranceTable = viewModelFactory.CreateToleranceTableViewModel();
            RoundnessToleranceTable.Group = Logic.ToleranceTableService.Contract.ToleranceTableGroup.Roundness;
            RoundnessToleranceTable.SelectedTable = project.RoundnessTable;
            RoundnessToleranceTable.SelectedColumn = project.RoundnessColumn;

            AngleToleranceTable = viewModelFactory.CreateToleranceTableViewModel();
            AngleToleranceTable.Group = Logic.ToleranceTableService.Contract.ToleranceTableGroup.Angle;
            AngleToleranceTable.SelectedTable = project.AngleTable;
            AngleToleranceTable.SelectedColumn = project.AngleColumn;
        }

        public event EventHandler<ResultDialogClosedEventArgs> ResultDialogClosedEvent;

        public string DialogTitle { get; }

        public ToleranceTableViewModel AngleToleranceTable { get; }

        public ToleranceTableViewModel LengthToleranceTable { get; }

        public ToleranceTableViewModel RoundnessToleranceTable { get; }


        public ICommand SaveCommand
        {
            get
            {
                if (_saveCommand == null)
                    _saveCommand = new DirectCommand(Save, null);

                return _saveCommand;
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                if (_cancelCommand == null)
                    _cancelCommand = new DirectCommand(Cancel, null);

                return _cancelCommand;
            }
        }

        /// <summary>
        /// Writes all six values back even when unchanged, then reports a positive result.
        /// </summary>
        private void Save(object obj)
        {
            _project.LengthTable = LengthToleranceTable.SelectedTable;
            _project.LengthColumn = LengthToleranceTable.SelectedColumn;
            _project.AngleTable = AngleToleranceTable.SelectedTable;
            _project.AngleColumn = AngleToleranceTable.SelectedColumn;
            _project.RoundnessTable = RoundnessToleranceTable.SelectedTable;
            _project.RoundnessColumn = RoundnessToleranceTable.SelectedColumn;

            ResultDialogClosedEvent?.Invoke(this, new ResultDialogClosedEventArgs(true));
        }

        /// <summary>
        /// Leaves the Project untouched; any edits stay only in the sub-view-models.
        /// </summary>
        private void Cancel(object obj)
        {
            ResultDialogClosedEvent?.Invoke(this, new ResultDialogClosedEventArgs(false));
        }
    }
}
