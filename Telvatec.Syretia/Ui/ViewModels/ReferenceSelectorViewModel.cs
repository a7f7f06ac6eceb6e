/*
 * Lets the user pick reference systems from the B-system label names of one document version and
 * shows the picks as one joined string. The constructor loads the names through the CAD commands
 * scope, wraps each name in a selectable item and listens for changes on that item. Each selection
 * change updates the ordered list of picked names and, from it, ReferenceSystem. Save and Cancel
 * close the dialog with true or false, and the caller then reads the picks through
 * GetSelectedReferences.
 */
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.Logic.CadCommands.Contract;
using Telvatec.Syretia.Ui.SharedViewModels;
using Telvatec.Syretia.Ui.ViewModels.BaseClasses;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

namespace Telvatec.Syretia.Ui.ViewModels
{
    public class ReferenceSelectorViewModel : DialogViewModel
    {
        private readonly ICadCommandsScoper _cadCommandsScoper;
        private readonly DocumentVersion _documentVersion;
        private readonly ILocalization _localization;
        private readonly ILogging _logger;
        /// <summary>
        /// Lock object registered for References in the constructor; WPF bindings take it when they
        /// access the collection.
        /// </summary>
        private readonly object _lockReferences = new object();
        /// <summary>
        /// Holds the picked names in the order they were selected, not in list order, and
        /// ReferenceSystem is built from it.
        /// </summary>
        private readonly List<string> _selectedReferences;
        private string _referenceSystem;
        private ICommand _saveCommand;
        private ICommand _cancelCommand;

        public ReferenceSelectorViewModel(
            ILogging logger,
            ILocalization localization,
            DocumentVersion documentVersion,
            ICadCommandsScoper cadCommandsScoper)
        {
            _logger = logger;
            _logger.Trace();
            _documentVersion = documentVersion;
            _cadCommandsScoper = cadCommandsScoper;
            _localization = localization;

            _selectedReferences = new List<string>();

            References = new ObservableCollection<Selectable<string>>();
            BindingOperations.EnableCollectionSynchronization(References, _lockReferences);

            LoadReferences();
        }

        public ObservableCollection<Selectable<string>> References { get; }

        public string ReferenceSystem
        {
            get => _referenceSystem;
            private set
            {
                _referenceSystem = value;
                OnPropertyChanged(nameof(ReferenceSystem));
            }
        }

        public override string DialogTitle => _localization.GetLocalizedStringFromResource("CharacteristicDetails", "ReferenceSystem");

        private void OnSelectableReferencePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Senders that are not selectable strings are ignored, and so is every property change
            // other than IsSelected.
            var selectableReference = sender as Selectable<string>;
            if (selectableReference == null) { return; }
            if (e.PropertyName != nameof(selectableReference.IsSelected)) { return; }

            // Because the value is compared with true, any other value goes to the removal branch.
            // Remove drops only the first equal name, so two items carrying the same name share
            // one entry slot each time one of them is deselected.
            if (selectableReference.IsSelected == true)
            {
                _selectedReferences.Add(selectableReference.Data);
            }
            else
            {
                _selectedReferences.Remove(selectableReference.Data);
            }
            // Names are joined in selection order: selecting "B2" and then "B1" gives "B2-B1",
            // deselecting "B2" afterwards gives "B1", and an empty selection gives an empty
            // string.
            ReferenceSystem = string.Join("-", _selectedReferences);
        }

        public ICommand SaveCommand
        {
            get
            {
                // The command is created on first read and then reused, so bindings receive the
                // same instance every time.
                _saveCommand ??= new DirectCommand(Save);
                return _saveCommand;
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                _cancelCommand ??= new DirectCommand(Cancel);
                return _cancelCommand;
            }
        }

        public IEnumerable<string> GetSelectedReferences()
        {
            _logger.Trace();
            // Returns the internal list itself, so a caller that keeps it sees later selection
            // changes.
            return _selectedReferences;
        }

        private void LoadReferences()
        {
            _logger.Trace();
            // Detaches the handler from items that are about to be discarded, so they no longer
            // change the selection after Clear.
            foreach (var item in References)
            {
                if (item is null) { continue; }
                item.PropertyChanged -= OnSelectableReferencePropertyChanged;
            }

            References.Clear();

            ICollection<string> bsystems = _cadCommandsScoper
                .Get(_documentVersion)
                .BSystemLabelGetAllNames();
            // When no names come back, References stays empty.
            if (bsystems is null) { return; }
            // StringDigitComparer decides the display order, and null names are then skipped
            // rather than shown.
            bsystems = bsystems.OrderBy(s => s, new StringDigitComparer()).ToList();
            foreach (var s in bsystems)
            {
                if (s is null) { continue; }
                var selectable = new Selectable<string>(s);
                selectable.PropertyChanged += OnSelectableReferencePropertyChanged;
                References.Add(selectable);
            }
        }

        private void Save(object obj)
        {
            CloseResultDialog(true);
        }

        private void Cancel(object obj)
        {
            CloseResultDialog(false);
        }
    }
}
