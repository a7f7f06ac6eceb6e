/*
 * Lets the user save, load, rename, delete and reset named export filters in the settings' filter
 * list, working on the shared UiFilter's root node. Save, Save As and Rename first open a name
 * editor through StartEditFilterName, which records a RenameAction. ApplyNameChanges later carries
 * out that action and only then adopts the new name, while DiscardNameChanges just closes the
 * editor. The event handlers rebuild FilterMetaData from the opened or active project whenever the
 * project, its special categories or its tags change. FilterName links the edited filter to a
 * stored node by name, and IsFilterChanged compares that node's Description with the current one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.CrossCutting.Settings;
using Telvatec.Syretia.Logic;
using Telvatec.Syretia.Logic.Events;
using Telvatec.Syretia.Ui.SharedViewModels;
using Telvatec.Syretia.Ui.ViewModels.BaseClasses;
using Ninject;

namespace Telvatec.Syretia.Ui.ViewModels
{
    /// <summary>
    /// Edits named export filters kept in the settings. A null or empty FilterName means the filter
    /// being edited has not been saved under a name. The classes, special categories and tags to
    /// filter by are those of the open project.
    /// </summary>
    public class FilterPopupViewModel : ViewModel,
        ISubscriber<ProjectOpenedEvent>,
        ISubscriber<SpecialCategoryAddedEvent>,
        ISubscriber<SpecialCategoriesUpdatedEvent>,
        ISubscriber<CharacteristicTagsUpdatedEvent>
    {
        private bool _isEditingFilterName;
        /// <summary>
        /// Name of the stored filter the current edit belongs to. It is null or empty while the
        /// filter is unsaved, and ResetFilter sets it back to null.
        /// </summary>
        private string _filterName;
        private FilterMetaData _filterMetaData;
        /// <summary>
        /// Name typed in the editor. It becomes FilterName only after ApplyNameChanges has done its
        /// work.
        /// </summary>
        private string _newFilterName;

        /// <summary>
        /// Tells ApplyNameChanges whether to rename the stored node or add a new one, depending on
        /// which command opened the editor.
        /// </summary>
        private enum RenameAction
        {
            Rename,
            Save,
            SaveAs
        }

        private RenameAction _renameAction;

        [Inject]
        public ISettingsManager SettingsManager { get; set; }
        [Inject]
        public UiFilter Filter { get; set; }
        [Inject]
        public IProjectLogic ProjectLogic { get; set; }
        [Inject]
        public ICharacteristicClassLogic CharacteristicClassLogic { get; set; }
        [Inject]
        public ISpecialCategoryLogic SpecialCategoryLogic { get; set; }
        [Inject]
        public ICharacteristicTagLogic CharacteristicTagLogic { get; set; }

        public DirectCommand SaveFilterCommand { get; private set; }
        public DirectCommand SaveFilterAsCommand { get; private set; }
        public DirectCommand LoadFilterCommand { get; private set; }
        public DirectCommand ResetFilterCommand { get; private set; }
        public DirectCommand RenameFilterCommand { get; private set; }
        public DirectCommand DeleteFilterCommand { get; private set; }
        public DirectCommand ApplyNameChangesCommand { get; private set; }
        public DirectCommand DiscardNameChangesCommand { get; private set; }

        /// <summary>
        /// The commands are created here rather than in a constructor, so they stay null until
        /// Initialize runs. Load, Reset and Delete pass null as their can-execute check.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            SaveFilterCommand = new DirectCommand(SaveFilter, CanSaveFilter);
            SaveFilterAsCommand = new DirectCommand(SaveFilterAs, CanSaveFilterAs);
            LoadFilterCommand = new DirectCommand(LoadFilter, null);
            ResetFilterCommand = new DirectCommand(ResetFilter, null);

            RenameFilterCommand = new DirectCommand(RenameFilter, CanRenameFilter);
            DeleteFilterCommand = new DirectCommand(DeleteFilter, null);

            ApplyNameChangesCommand = new DirectCommand(ApplyNameChanges, CanApplyNameChanges);
            DiscardNameChangesCommand = new DirectCommand(DiscardNameChanges, CanDiscardNameChanges);
        }

        #region FilterName

        public string FilterName
        {
            get { return _filterName; }
            set { SetProperty(ref _filterName, value, "FilterName"); }
        }

        public string NewFilterName
        {
            get { return _newFilterName; }
            set { SetProperty(ref _newFilterName, value, "NewFilterName"); }
        }

        public bool IsFilterChanged
        {
            get
            {
                // Finds the stored node with the current name. If nothing matches, the filter
                // counts as unchanged.
                ExportFilterNode filterNode = SettingsManager.Settings.Filters.Value
                                                                 .FirstOrDefault(f => Equals(f?.Name, FilterName));

                if (filterNode == null)
                    return false;

                // Changes are detected only through Description, so two filters with equal
                // descriptions count as the same.
                return !string.Equals(filterNode.Description, Filter.Root.Filter.Description);
            }
        }


        /// <summary>
        /// Shared entry point for Save, Save As and Rename. The action is stored before the editor
        /// opens, and the editor starts with the given name, which is empty for a first save.
        /// </summary>
        private void StartEditFilterName(RenameAction action, string filterName)
        {
            _renameAction = action;
            NewFilterName = filterName;
            IsEditingFilterName = true;
        }

        public bool IsEditingFilterName
        {
            get { return _isEditingFilterName; }
            set { SetProperty(ref _isEditingFilterName, value, "IsEditingFilterName"); }
        }

        public FilterMetaData FilterMetaData
        {
            get { return _filterMetaData; }
            set { SetProperty(ref _filterMetaData, value, "FilterMetaData"); }
        }

        /// <summary>
        /// Builds a new FilterMetaData rather than editing the old one, so one property-changed
        /// notification updates every binding. Classes are fetched without a project, while special
        /// categories and tags come from the given project.
        /// </summary>
        private void ReloadFilterMetaData(Project project)
        {
            FilterMetaData = new FilterMetaData
            {
                CharacteristicClasses = CharacteristicClassLogic.Get().ToList(),
                SpecialCategories = SpecialCategoryLogic.GetList(project.Id).ToList(),
                CharacteristicTags = CharacteristicTagLogic.Get(project).ToList()
            };
        }

        public void OnEventHandler(ProjectOpenedEvent e)
        {
            ReloadFilterMetaData(e.Project);
        }

        public void OnEventHandler(SpecialCategoryAddedEvent e)
        {
            // Category and tag events carry no project, so the active project is fetched here.
            ReloadFilterMetaData(ProjectLogic.GetActive());
        }

        public void OnEventHandler(SpecialCategoriesUpdatedEvent e)
        {
            ReloadFilterMetaData(ProjectLogic.GetActive());
        }

        public void OnEventHandler(CharacteristicTagsUpdatedEvent e)
        {
            ReloadFilterMetaData(ProjectLogic.GetActive());
        }

        #endregion

        #region SaveFilterCommand

        private bool CanSaveFilter(object a)
        {
            // Raised on every can-execute query so the view re-reads IsFilterChanged, which has no
            // backing field that could raise the notification.
            RaisePropertyChanged("IsFilterChanged");

            // Enabled when the stored description differs, or when nothing has been saved yet and
            // the mode is not Lock. Right after ResetFilter both conditions fail, so Save stays
            // disabled until the mode changes.
            return IsFilterChanged ||
                   (FilterName.IsNullOrEmpty() && Filter.Root.CurrentFilterMode != FilterModes.Lock);
        }

        private void SaveFilter(object a)
        {
            // An unsaved filter needs a name first, so the editor opens empty and ApplyNameChanges
            // adds the filter afterwards.
            if (FilterName.IsNullOrEmpty())
            {
                StartEditFilterName(RenameAction.Save, "");
                return;
            }

            SaveFilterInternal();
        }

        #endregion

        #region SaveFilterAsCommand

        private bool CanSaveFilterAs(object a)
        {
            return !FilterName.IsNullOrEmpty();
        }

        private void SaveFilterAs(object a)
        {
            // Starts the editor with the current name. CanApplyNameChanges keeps Apply disabled
            // until the name is changed to one that is not already stored.
            StartEditFilterName(RenameAction.SaveAs, FilterName);
        }

        #endregion

        #region LoadFilterCommand

        private void LoadFilter(object o)
        {
            // Parameters that are not an ExportFilterNode are ignored.
            if (!(o is ExportFilterNode filter))
                return;

            // The view works on the result of Clone, not on the stored node, so edits reach the
            // settings only through Save.
            Filter.Root = new FilterNodeViewModel {Filter = filter.Clone()};
            FilterName = filter.Name;
        }

        #endregion

        #region ResetFilterCommand

        private void ResetFilter(object a)
        {
            Filter.Root.CurrentFilterMode = FilterModes.Lock;
            FilterName = null;
        }

        #endregion

        #region RenameCommand

        private bool CanRenameFilter(object o)
        {
            return !FilterName.IsNullOrEmpty();
        }

        private void RenameFilter(object a)
        {
            StartEditFilterName(RenameAction.Rename, FilterName);
        }

        #endregion

        #region DeleteCommand

        private void DeleteFilter(object o)
        {
            if (!(o is ExportFilterNode node))
                return;

            ExportFilterNode selectedFilter =
                SettingsManager.Settings.Filters.Value.FirstOrDefault(f => f.Name.Equals(node.Name));

            // Nothing is removed if no stored filter has that name.
            if (selectedFilter == null)
                return;

            SettingsManager.Settings.Filters.Remove(selectedFilter);

            // If the deleted filter was the current one, reset the filter name.
            if (string.Equals(FilterName, node.Name))
                ResetFilter(null);
        }

        #endregion

        #region ApplyNameChangesCommand

        private bool CanApplyNameChanges(object a)
        {
            // The new name must be non-empty and unused. For example, with filters A and B stored,
            // typing B keeps Apply disabled, which also blocks Save As under an existing name.
            return IsEditingFilterName && !NewFilterName.IsNullOrEmpty() &&
                   SettingsManager.Settings.Filters.Value.All(f => !string.Equals(f.Name, NewFilterName));
        }

        private void ApplyNameChanges(object obj)
        {
            // Order matters here: RenameFilter() finds the node by the old FilterName, which is
            // replaced by NewFilterName only after the switch.
            switch (_renameAction)
            {
                case RenameAction.Rename:
                    RenameFilter();
                    break;
                case RenameAction.Save:
                    AddFilter();
                    break;
                // Save As adds a new node as Save does, so the original filter stays stored under
                // its old name.
                case RenameAction.SaveAs:
                    AddFilter();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            FilterName = NewFilterName;
            IsEditingFilterName = false;
        }

        private bool CanDiscardNameChanges(object a)
        {
            return IsEditingFilterName;
        }

        private void DiscardNameChanges(object obj)
        {
            IsEditingFilterName = false;
        }

        private void AddFilter()
        {
            // The new node gets NewFilterName and takes the current root's filter contents through
            // AssignFrom.
            var filter = new ExportFilterNode {Name = NewFilterName};

            filter.AssignFrom(Filter.Root.Filter);
            SettingsManager.Settings.Filters.Append(filter);
        }

        private void RenameFilter()
        {
            // FilterName still holds the old name at this point.
            ExportFilterNode selectedFilter = SettingsManager.Settings.Filters.Value
                                                              .FirstOrDefault(f => f.Name.Equals(FilterName));

            if (selectedFilter == null)
                return;

            // The node is taken out of the list, renamed and appended again, instead of being
            // edited in place.
            SettingsManager.Settings.Filters.Remove(selectedFilter);
            selectedFilter.Name = NewFilterName;
            SettingsManager.Settings.Filters.Append(selectedFilter);
        }

        private void SaveFilterInternal()
        {
            // Overwrites the stored node named FilterName with the current contents. Nothing
            // happens if no such node exists.
            ExportFilterNode selectedFilter =
                SettingsManager.Settings.Filters.Value.FirstOrDefault(f => f.Name.Equals(FilterName));

            if (selectedFilter == null)
                return;

            // Uses the same remove, update and append order as the rename.
            SettingsManager.Settings.Filters.Remove(selectedFilter);
            selectedFilter.AssignFrom(Filter.Root.Filter);
            SettingsManager.Settings.Filters.Append(selectedFilter);
        }

        #endregion
    }
}
