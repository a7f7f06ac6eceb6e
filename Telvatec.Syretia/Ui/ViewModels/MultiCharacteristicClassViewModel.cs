/*
 * Combines several class view models into one entry that shows whichever sub-class is current.
 * Symbol, SymbolComplement, Name, Description and SelectClass pass through to the current
 * sub-class. The current sub-class starts as the first non-null one passed in, and Reset returns
 * to it. Property changes of any sub-class are re-raised under the same name. Changing the current
 * sub-class raises notifications for the passed-through properties and for
 * SubClassesWithoutCurrent.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Telvatec.Syretia.CrossCutting.Common;

namespace Telvatec.Syretia.Ui.ViewModels
{
    public class MultiCharacteristicClassViewModel : CharacteristicClassViewModel
    {
        private CharacteristicClassViewModel _currentClassViewModel;

        private bool _isPopupOpen;

        public MultiCharacteristicClassViewModel(params CharacteristicClassViewModel[] subClasses)
            : base(null)
        {
            // Null entries are dropped before the change handlers are attached, so the first
            // remaining entry becomes the default.
            SubClasses = subClasses.WhereNotNull().ToList();
            foreach (CharacteristicClassViewModel vm in SubClasses)
                vm.PropertyChanged += OnSubClassPropertyChanged;

            Reset();
        }

        private void OnSubClassPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(e.PropertyName);
        }

        public List<CharacteristicClassViewModel> SubClasses { get; }

        public IEnumerable<CharacteristicClassViewModel> SubClassesWithoutCurrent
        {
            // Sub-classes are compared by class Id, so any sub-class sharing the current one's Id
            // is hidden as well.
            get { return SubClasses.Where(vm => vm.CharacteristicClass.Id != _currentClassViewModel?.CharacteristicClass.Id); }
        }

        public CharacteristicClassViewModel DefaultClassViewModel
        {
            get { return SubClasses.FirstOrDefault(); }
        }

        public CharacteristicClassViewModel CurrentClassViewModel
        {
            get { return _currentClassViewModel; }
            set
            {
                if (!SetProperty(ref _currentClassViewModel, value, "CurrentClassViewModel"))
                    return;

                // Choosing a sub-class also marks it as the current stamp class through the
                // override below.
                IsCurrentStampClass = true;

                OnPropertyChanged("Symbol");
                OnPropertyChanged("SymbolComplement");
                OnPropertyChanged("Name");
                OnPropertyChanged("Description");

                OnPropertyChanged("SubClassesWithoutCurrent");
            }
        }

        public override bool IsCurrentStampClass
        {
            // True if any sub-class is the stamp class, not only the current one. The setter
            // writes to the current sub-class alone.
            get { return SubClasses.Any(s => s.IsCurrentStampClass); }
            set
            {
                _currentClassViewModel.IsCurrentStampClass = value;
                OnPropertyChanged("IsCurrentStampClass");
            }
        }

        public bool IsPopupOpen
        {
            get { return _isPopupOpen; }
            set { SetProperty(ref _isPopupOpen, value, "IsPopupOpen"); }
        }

        public override string Symbol
        {
            get { return _currentClassViewModel.Symbol; }
        }

        public override string SymbolComplement
        {
            get { return _currentClassViewModel.SymbolComplement; }
        }

        public override string Name
        {
            get { return _currentClassViewModel.Name; }
        }

        public override string Description
        {
            get { return _currentClassViewModel.Description; }
        }

        public override void SelectClass(object o)
        {
            _currentClassViewModel.SelectClass(o);
        }

        public void Reset()
        {
            // Sets the field directly and skips the setter, so a reset does not change
            // IsCurrentStampClass.
            _currentClassViewModel = DefaultClassViewModel;

            OnPropertyChanged("Symbol");
            OnPropertyChanged("SymbolComplement");
            OnPropertyChanged("Name");
            OnPropertyChanged("Description");

            OnPropertyChanged("SubClassesWithoutCurrent");
        }
    }
}
