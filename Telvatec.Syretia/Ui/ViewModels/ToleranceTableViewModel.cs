using Telvatec.Syretia.CrossCutting.Settings;
using Telvatec.Syretia.Logic.ToleranceTableService;
using Telvatec.Syretia.Logic.ToleranceTableService.Contract;
using Telvatec.Syretia.Ui.ViewModels.BaseClasses;
using Ninject;
using System.Collections.Generic;
using System.Linq;
using Telvatec.Syretia.CrossCutting.Common;

namespace Telvatec.Syretia.Ui.ViewModels
{
    using System;

    /// <summary>
    /// The tolerance table view model
    /// </summary>
    /// <seealso cref="Telvatec.Syretia.Ui.ViewModels.BaseClasses.ViewModel" />
    public class ToleranceTableViewModel : ViewModel
    {
        private ToleranceTableGroup _group;
        private string _selectedColumn;
        private Guid? _selectedTable;
        /// <summary>
        /// This starts empty, so Tables is never null before the first Group assignment.
        /// </summary>
        private List<IToleranceTable> _tables = new List<IToleranceTable>();
        /// <summary>
        /// A null value means no real table is selected.
        /// </summary>
        private ICollection<string> _columns;

        /// <summary>
        /// Gets or sets the tolerance service.
        /// </summary>
        [Inject]
        public IToleranceTableService ToleranceService { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [make tables dependent on setting].
        /// </summary>
        public bool MakeTablesDependentOnSetting { get; set; } = true;

        /// <summary>
        /// Gets or sets the settings manager.
        /// </summary>
        [Inject]
        public ISettingsManager SettingsManager { get; set; }

        /// <summary>
        /// Gets or sets the localization.
        /// </summary>
        [Inject]
        public ILocalization Localization { get; set; }

        /// <summary>
        /// Gets or sets the columns.
        /// </summary>
        public ICollection<string> Columns
        {
            get => _columns;
            set => SetProperty(ref _columns, value);
        }

        /// <summary>
        /// Gets or sets the tables.
        /// </summary>
        public List<IToleranceTable> Tables
        {
            get => _tables;
            set => SetProperty(ref _tables, value);
        }

        /// <summary>
        /// Gets or sets the group.
        /// </summary>
        public ToleranceTableGroup Group
        {
            get => _group;
            set
            {
                // The raw group is stored and returned from the getter, even when the listed
                // tables come from a substituted group.
                _group = value;

                var group = _group;
                // When tables depend on the setting and the setting is off, the tables for
                // UncertainSteepnessTable are taken from CircularRunout.
                if (this.MakeTablesDependentOnSetting
                    && _group == ToleranceTableGroup.UncertainSteepnessTable
                    && !(bool)this.SettingsManager.Settings.CharacteristicUseRoundnessOrLengthToleranceForRadius)
                {
                    group = ToleranceTableGroup.CircularRunout;
                }

                // Null tables are dropped. ToList gives a separate list, so the insert below does
                // not touch the service's collection.
                Tables = this.ToleranceService.GetTables(group, true).WhereNotNull().ToList();
                // A "no table" entry with Guid.Empty always sits at index 0. SelectedTable treats
                // Guid.Empty as no selection.
                Tables.Insert(0, new ToleranceTable(Guid.Empty, Localization.GetLocalizedStringFromResource("ProjectSettingsMenu", "NoTable"), group, true, string.Empty));
                // This is raised on every assignment, even when the value is unchanged, because
                // the field is set directly.
                OnPropertyChanged(nameof(Group));
            }
        }

        /// <summary>
        /// Gets or sets the selected column.
        /// </summary>
        public string SelectedColumn
        {
            get => _selectedColumn;
            set => SetProperty(ref _selectedColumn, value);
        }

        /// <summary>
        /// Gets or sets the selected table.
        /// </summary>
        public Guid? SelectedTable
        {
            get => _selectedTable;
            set
            {
                // The columns are reloaded only when the selection actually changes.
                if (SetProperty(ref _selectedTable, value))
                {
                    // Both null and Guid.Empty mean no table.
                    if (_selectedTable.HasValue && _selectedTable.Value != Guid.Empty)
                    {
                        var table = ToleranceService.GetTable(_selectedTable.Value);
                        // A selected table that is missing from the current list is appended, so
                        // the selection can still be shown.
                        if (!Tables.Contains(table))
                        {
                            Tables.Add(table);
                        }

                        // A null result from the service leaves Columns null.
                        var columns = this.ToleranceService.GetColumnNames(_selectedTable.Value)?.WhereNotNull().ToList();
                        if (Group == ToleranceTableGroup.ProfileLengthTolerance)
                        {
                            // For ProfileLengthTolerance, an empty column at index 0 becomes the
                            // default selection.
                            columns?.Insert(0, string.Empty);
                        }
                        Columns = columns;
                        // This is null when the list is null or empty. The branch without a table
                        // uses an empty string instead.
                        SelectedColumn = Columns?.FirstOrDefault();
                    }
                    else
                    {
                        Columns = null;
                        SelectedColumn = string.Empty;
                    }
                }
            }
        }
    }
}
