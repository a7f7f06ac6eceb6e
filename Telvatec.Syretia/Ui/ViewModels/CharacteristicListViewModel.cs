using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.Logic;
using Telvatec.Syretia.Logic.Events;
using Telvatec.Syretia.Ui.Interactivity.Contract;
using Telvatec.Syretia.Ui.SharedViewModels;
using Telvatec.Syretia.Ui.ViewModels.BaseClasses;
using Telvatec.Syretia.Ui.ViewModels.Events;
using Ninject;
using Ninject.Parameters;
using Ninject.Syntax;

namespace Telvatec.Syretia.Ui.ViewModels
{
    /// <summary>
    /// Tool pane listing the characteristics of the active drawing in their sort order. The list
    /// follows the selection of the drawing and hands its own selection, moves and sorts to the
    /// logic; its context menu duplicates, renumbers and gives class, special category and tags to
    /// the selected rows.
    /// </summary>
    public class CharacteristicListViewModel : WorkspaceToolViewModel,
        ICharacteristicsEditTagsContract,
        ISubscriber<ActiveDocumentChangedEvent>,
        ISubscriber<ProjectClosedEvent>,
        ISubscriber<SelectedCharacteristicsChangedEvent>,
        ISubscriber<CharacteristicsAddedEvent>,
        ISubscriber<CharacteristicsUpdatedEvent>,
        ISubscriber<CharacteristicUpdatedClassEvent>,
        ISubscriber<CharacteristicsUpdatedTagsEvent>,
        ISubscriber<CharacteristicDeletedEvent>,
        ISubscriber<CharacteristicSortNumberUpdatedEvent>,
        ISubscriber<CharacteristicNumberUpdatedEvent>,
        ISubscriber<CharacteristicListForceFullRebuildEvent>,
        ISubscriber<TransferFinishedEvent>,
        ISubscriber<DeleteSelectedCharacteristicEvent>
    {
        public enum CharacteristicCollectionSortings
        {
            StampNumberAscending,
            StampNumberDescending,
            TitleAscending,
            TitleDescending
        }

        private readonly object _characteristicsLock = new object();
        private DocumentVersionViewModel _document;
        private CharacteristicCollectionSortings _characteristicCollectionSorting;
        private CharacteristicViewModel _presentedCharacteristic;
        private FilterNodeViewModel _filterRoot;
        private ICommand _duplicateCommand;
        private ICommand _duplicateReStampCommand;
        private ICommand _renumberByListOrderCommand;
        private ICommand _renumberByPositionCommand;
        private ICommand _updateClassCommand;
        private ICommand _updateSpecialCategoryCommand;
        private ICommand _toggleTagCommand;

        public CharacteristicListViewModel()
        {
            ContentId = nameof(CharacteristicListViewModel);
            BindingOperations.EnableCollectionSynchronization(Characteristics, _characteristicsLock);
        }

        [Inject]
        public IResolutionRoot ResolutionRoot { get; set; }

        [Inject]
        public ICharacteristicLogic CharacteristicLogic { get; set; }

        [Inject]
        public SelectionService SelectionService { get; set; }

        [Inject]
        public IDialogService DialogService { get; set; }

        [Inject]
        public ICharacteristicTagLogic CharacteristicTagLogic { get; set; }

        /// <summary>
        /// The filter of the drawings; a row it leaves out is shown faded.
        /// </summary>
        [Inject]
        public UiFilter UiFilter { get; set; }

        /// <summary>
        /// The classes, special categories and tags the context menu offers.
        /// </summary>
        [Inject]
        public CharacteristicClassesViewModel CharacteristicClasses { get; set; }

        [Inject]
        public SpecialCategoriesViewModel SpecialCategories { get; set; }

        [Inject]
        public CharacteristicTagsViewModel CharacteristicTags { get; set; }

        /// <summary>
        /// A sub-copy of each selected characteristic, numbered after it with the next free postfix.
        /// </summary>
        public ICommand DuplicateCommand => _duplicateCommand ??= new DirectCommand(_ => RunOnSelection((selection, document) => CharacteristicLogic.Duplicate(selection, document, DuplicateMethod.SourceDuplicate)));

        /// <summary>
        /// A copy of each selected characteristic with a new number of its own.
        /// </summary>
        public ICommand DuplicateReStampCommand => _duplicateReStampCommand ??= new DirectCommand(_ => RunOnSelection((selection, document) => CharacteristicLogic.Duplicate(selection, document, DuplicateMethod.ReStamp)));

        public ICommand RenumberByListOrderCommand => _renumberByListOrderCommand ??= new DirectCommand(_ => RunOnSelection((selection, document) => CharacteristicLogic.Renumber(selection, document, true)));

        public ICommand RenumberByPositionCommand => _renumberByPositionCommand ??= new DirectCommand(_ => RunOnSelection((selection, document) => CharacteristicLogic.RenumberByPosition(document, selection)));

        /// <summary>
        /// The parameter is the chosen CharacteristicClassViewModel.
        /// </summary>
        public ICommand UpdateClassCommand => _updateClassCommand ??= new DirectCommand(p => RunOnSelection((selection, document) =>
        {
            foreach (var characteristic in selection)
            {
                CharacteristicLogic.UpdateClass(characteristic, ((CharacteristicClassViewModel)p).CharacteristicClass, true);
            }
        }));

        /// <summary>
        /// The parameter is the chosen SpecialCategoryViewModel, one of the project's categories.
        /// </summary>
        public ICommand UpdateSpecialCategoryCommand => _updateSpecialCategoryCommand ??= new DirectCommand(p => RunOnSelection((selection, document) =>
        {
            foreach (var characteristic in selection)
            {
                characteristic.SpecialCategoryId = ((SpecialCategoryViewModel)p).SpecialCategory.Id;
                CharacteristicLogic.UpdateSpecialCategory(characteristic, true);
            }
        }));

        /// <summary>
        /// The parameter is the chosen CharacteristicTagViewModel. A tag that all selected
        /// characteristics have is taken off; otherwise all get it.
        /// </summary>
        public ICommand ToggleTagCommand => _toggleTagCommand ??= new DirectCommand(p =>
        {
            var tag = (CharacteristicTagViewModel)p;
            var assign = tag.IsAssigned != true;
            RunOnSelection((selection, document) => CharacteristicTagLogic.ToggleCharacteristicsTag(selection, tag.CharacteristicTag, assign));
        });

        public ObservableCollection<CharacteristicViewModel> Characteristics { get; } = new ObservableCollection<CharacteristicViewModel>();

        public CharacteristicCollectionSortings CharacteristicCollectionSorting
        {
            get => _characteristicCollectionSorting;
            set => SetProperty(ref _characteristicCollectionSorting, value);
        }

        /// <summary>
        /// The row the view scrolls into sight.
        /// </summary>
        public CharacteristicViewModel PresentedCharacteristic
        {
            get => _presentedCharacteristic;
            set => SetProperty(ref _presentedCharacteristic, value);
        }

        IEnumerable<Characteristic> ICharacteristicsEditTagsContract.Characteristics => SelectedRows().Select(vm => vm.Characteristic).ToList();

        public override void Initialize()
        {
            base.Initialize();
            PaneTitle = Localizer.GetLocalizedStringFromResource("UIResources", "CharacteristicList");
            _filterRoot = UiFilter.Root;
            _filterRoot.PropertyChanged += OnFilterChanged;
            UiFilter.PropertyChanged += OnFilterChanged;
        }

        /// <summary>
        /// Opening a saved filter replaces its root, the filter view sets new criteria and Reset
        /// changes the mode; each shows the rows anew, faded as the filter says.
        /// </summary>
        private void OnFilterChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_filterRoot != UiFilter.Root)
            {
                _filterRoot.PropertyChanged -= OnFilterChanged;
                _filterRoot = UiFilter.Root;
                _filterRoot.PropertyChanged += OnFilterChanged;
            }

            Commander.BeginRun(Rebuild);
        }

        protected override void OnCultureChanged(object sender, CultureChangedEventArgs args)
        {
            PaneTitle = Localizer.GetLocalizedStringFromResource("UIResources", "CharacteristicList");
            base.OnCultureChanged(sender, args);
        }

        /// <summary>
        /// Brings the row of the first of the characteristics into sight.
        /// </summary>
        public void PresentFirst(IEnumerable<Characteristic> characteristics)
        {
            var first = characteristics?.FirstOrDefault();
            if (first == null)
            {
                return;
            }

            lock (_characteristicsLock)
            {
                PresentedCharacteristic = Characteristics.FirstOrDefault(vm => vm.Characteristic.Id == first.Id);
            }
        }

        public void SortByStampNumber(bool descending)
        {
            Sort(list => CharacteristicLogic.SortByStampNumber(list, descending));
        }

        public void SortByTitle(bool descending)
        {
            Sort(list => CharacteristicLogic.SortByTitle(list, descending));
        }

        /// <summary>
        /// Moves the selected rows before or after the marked row, as its insert marker says.
        /// </summary>
        public void MoveTo(CharacteristicViewModel target)
        {
            if (target == null || target.InsertMarker == Position.No)
            {
                return;
            }

            List<CharacteristicViewModel> rows;
            lock (_characteristicsLock)
            {
                rows = Characteristics.ToList();
            }

            var selection = rows.Where(vm => vm.IsSelected && vm != target).Select(vm => vm.Characteristic).ToList();
            var index = rows.IndexOf(target) + (target.InsertMarker == Position.After ? 1 : 0);
            var before = rows.Take(index).Where(vm => !vm.IsSelected || vm == target).Select(vm => vm.Characteristic).ToList();
            var after = rows.Skip(index).Where(vm => !vm.IsSelected || vm == target).Select(vm => vm.Characteristic).ToList();
            target.InsertMarker = Position.No;
            if (selection.Count == 0)
            {
                return;
            }

            Commander.BeginRun(() =>
            {
                try
                {
                    CharacteristicLogic.Move(before, selection, after, true);
                    Rebuild();
                }
                catch (Exception ex)
                {
                    DialogService.ShowExceptionDialog(ex);
                }
            });
        }

        public void AddToSelection(CharacteristicViewModel[] rows)
        {
            SetSelected(rows, true);
        }

        public void RemoveFromSelection(CharacteristicViewModel[] rows)
        {
            SetSelected(rows, false);
        }

        private void SetSelected(IEnumerable<CharacteristicViewModel> rows, bool selected)
        {
            // Rows that already show the state came from the drawing's selection; only changes of
            // the list itself go to the selection service.
            foreach (var row in rows.Where(r => r.IsSelected != selected).ToList())
            {
                row.IsSelected = selected;
                Commander.BeginRun(() => SelectionService.SetSelected(row.Characteristic, selected));
            }
        }

        /// <summary>
        /// Runs an entry of the context menu in the background on the characteristics of the
        /// selected rows, in list order.
        /// </summary>
        private void RunOnSelection(Action<List<Characteristic>, DocumentVersion> action)
        {
            var document = _document?.DocumentVersion;
            var selection = SelectedRows().Select(vm => vm.Characteristic).ToList();
            if (document == null || selection.Count == 0)
            {
                return;
            }

            Commander.BeginRun(() =>
            {
                try
                {
                    action(selection, document);
                }
                catch (Exception ex)
                {
                    DialogService.ShowExceptionDialog(ex);
                }
            });
        }

        private IEnumerable<CharacteristicViewModel> SelectedRows()
        {
            lock (_characteristicsLock)
            {
                return Characteristics.Where(vm => vm.IsSelected).ToList();
            }
        }

        private void Sort(Action<List<Characteristic>> sort)
        {
            var document = _document?.DocumentVersion;
            if (document == null)
            {
                return;
            }

            Commander.BeginRun(() =>
            {
                try
                {
                    sort(CharacteristicLogic.Get(document));
                    Rebuild();
                }
                catch (Exception ex)
                {
                    DialogService.ShowExceptionDialog(ex);
                }
            });
        }

        /// <summary>
        /// Builds the rows anew from the characteristics of the active drawing.
        /// </summary>
        private void Rebuild()
        {
            var document = _document;
            var characteristics = document == null
                ? new List<Characteristic>()
                : CharacteristicLogic.GetReadonly(document.DocumentVersion).Where(c => !c.Deleted).OrderBy(c => c.SortNumberAsDecimal).ToList();
            var filter = document?.UiFilter;
            var rows = characteristics.Select(c =>
            {
                var row = ResolutionRoot.Get<CharacteristicViewModel>(new ConstructorArgument("characteristic", c));
                row.IsFiltered = filter?.Root != null && !filter.MatchFilter(c, false);
                return row;
            }).ToList();

            lock (_characteristicsLock)
            {
                foreach (var row in Characteristics)
                {
                    row.Dispose();
                }

                Characteristics.Clear();
                foreach (var row in rows)
                {
                    Characteristics.Add(row);
                }
            }
        }

        private bool IsActive(DocumentVersion documentVersion) => documentVersion != null && _document?.DocumentVersion.Id == documentVersion.Id;

        public void OnEventHandler(ActiveDocumentChangedEvent e)
        {
            _document = e.NewDocument as DocumentVersionViewModel;
            Rebuild();
        }

        public void OnEventHandler(ProjectClosedEvent e)
        {
            _document = null;
            Rebuild();
        }

        public void OnEventHandler(SelectedCharacteristicsChangedEvent e)
        {
            if (!IsActive(e.DocumentVersion))
            {
                return;
            }

            var selectedIds = new HashSet<Guid>(e.SelectedCharacteristics.Select(c => c.Id));
            lock (_characteristicsLock)
            {
                foreach (var row in Characteristics)
                {
                    row.IsSelected = selectedIds.Contains(row.Characteristic.Id);
                }
            }

            PresentFirst(e.SelectedCharacteristics.Skip(Math.Max(0, e.SelectedCharacteristics.Count - 1)));
        }

        public void OnEventHandler(CharacteristicsAddedEvent e)
        {
            if (IsActive(e.DocumentVersion))
            {
                Rebuild();
            }
        }

        public void OnEventHandler(CharacteristicsUpdatedEvent e)
        {
            var updated = e.Characteristics.ToDictionary(c => c.Id);
            lock (_characteristicsLock)
            {
                foreach (var row in Characteristics)
                {
                    if (updated.TryGetValue(row.Characteristic.Id, out var characteristic))
                    {
                        row.UpdateCharacteristic(characteristic);
                    }
                }
            }
        }

        /// <summary>
        /// The logic hands on the caller's characteristic, which still holds the old class. It
        /// takes the stored class, type and recalculated tolerances here, so the update event that
        /// follows shows the new class in the row and in the details.
        /// </summary>
        public void OnEventHandler(CharacteristicUpdatedClassEvent e)
        {
            var stored = CharacteristicLogic.Get(e.Characteristic.Id);
            if (stored == null)
            {
                return;
            }

            e.Characteristic.ClassId = stored.ClassId;
            e.Characteristic.Class = stored.Class;
            e.Characteristic.CharacteristicType = stored.CharacteristicType;
            e.Characteristic.UpperTolerance = stored.UpperTolerance;
            e.Characteristic.LowerTolerance = stored.LowerTolerance;
        }

        /// <summary>
        /// The rows take the new tags, from which the tag submenu shows what is assigned. The tag
        /// tool hands a characteristic on once for each of its stamps it spans.
        /// </summary>
        public void OnEventHandler(CharacteristicsUpdatedTagsEvent e)
        {
            var updated = e.Characteristics.GroupBy(c => c.Id).ToDictionary(g => g.Key, g => g.Last());
            lock (_characteristicsLock)
            {
                foreach (var row in Characteristics)
                {
                    if (updated.TryGetValue(row.Characteristic.Id, out var characteristic))
                    {
                        row.Characteristic.TaggedCharacteristics = characteristic.TaggedCharacteristics;
                    }
                }
            }
        }

        public void OnEventHandler(CharacteristicDeletedEvent e)
        {
            if (IsActive(e.DocumentVersion))
            {
                Rebuild();
            }
        }

        public void OnEventHandler(CharacteristicSortNumberUpdatedEvent e)
        {
            Rebuild();
        }

        public void OnEventHandler(CharacteristicNumberUpdatedEvent e)
        {
            Rebuild();
        }

        public void OnEventHandler(CharacteristicListForceFullRebuildEvent e)
        {
            Rebuild();
        }

        public void OnEventHandler(TransferFinishedEvent e)
        {
            if (IsActive(e.TargetDocumentVersion))
            {
                Rebuild();
            }
        }

        /// <summary>
        /// Del or Backspace in the drawing deletes the selected characteristics, after the logic
        /// asked for confirmation.
        /// </summary>
        public void OnEventHandler(DeleteSelectedCharacteristicEvent e)
        {
            var document = _document?.DocumentVersion;
            if (document == null)
            {
                return;
            }

            var selected = SelectionService.GetSelected(document);
            if (selected.Count == 0)
            {
                return;
            }

            CharacteristicLogic.Delete(selected, document, true);
        }
    }
}
