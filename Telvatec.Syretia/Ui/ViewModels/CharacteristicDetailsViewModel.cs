/*
 * Shows the values of the characteristics selected in the active drawing and writes edits back to
 * them. Event handlers track the active drawing and its selection and pass each new selection
 * through ShowOnUiThread to Show. Show fills SelectedCharacteristics, and Load then copies the
 * values that all selected characteristics share into the editable properties and tag rows. Any
 * later edit of a property or a tag records its name in _changedProperties and revalidates, which
 * enables the Apply and Reset commands. Apply copies the recorded edits and writes only those to
 * each characteristic and its tags inside a Commander.BeginRun call.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using FluentValidation.Results;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.CrossCutting.Settings;
using Telvatec.Syretia.Logic;
using Telvatec.Syretia.Logic.Events;
using Telvatec.Syretia.Logic.ToleranceTableService.Contract;
using Telvatec.Syretia.Ui.Interactivity.Contract;
using Telvatec.Syretia.Ui.SharedViewModels;
using Telvatec.Syretia.Ui.ViewModels.BaseClasses;
using Telvatec.Syretia.Ui.ViewModels.Events;
using Telvatec.Syretia.Ui.ViewModels.Validators;
using Ninject;

namespace Telvatec.Syretia.Ui.ViewModels
{
    /// <summary>
    /// Tool pane showing the values of the characteristics selected in the active drawing. With
    /// several selected, a value shows only where all agree. Edited values are checked by
    /// CharacteristicDetailsValidator and written through the characteristic logic on apply.
    /// </summary>
    public class CharacteristicDetailsViewModel : WorkspaceToolViewModel,
        ISubscriber<ActiveDocumentChangedEvent>,
        ISubscriber<ProjectClosedEvent>,
        ISubscriber<SelectedCharacteristicsChangedEvent>,
        ISubscriber<CharacteristicsUpdatedEvent>
    {
        /// <summary>
        /// Names of the properties edited since the last Load, as CallerMemberName gives them, plus
        /// nameof(SelectedTags) for tag toggles. Apply writes only these properties, and both
        /// commands stay disabled while the set is empty.
        /// </summary>
        private readonly HashSet<string> _changedProperties = new HashSet<string>();
        private CharacteristicDetailsValidator _validator;
        private DocumentVersion _documentVersion;
        private string _stampNumber;
        private string _prefix;
        private string _postfix;
        private string _nominalValue;
        private string _upperTolerance;
        private string _lowerTolerance;
        private string _fit;
        private string _countString;
        private bool? _useToleranceTable;
        private Guid? _toleranceTable;
        private ValidationResult _validationResult;
        /// <summary>
        /// True while Load sets the properties, so that SetChanged and OnTagChanged do not count
        /// the loaded values as edits.
        /// </summary>
        private bool _isLoading;

        public CharacteristicDetailsViewModel()
        {
            ContentId = nameof(CharacteristicDetailsViewModel);
            // Apply needs at least one edit and no validation error, while Reset, which reloads,
            // needs only an edit; Validate calls CommandManager.InvalidateRequerySuggested so
            // these conditions are checked again.
            ApplyCommand = new DirectCommand(_ => Apply(), _ => _changedProperties.Count > 0 && !HasErrors);
            ResetCommand = new DirectCommand(_ => Load(), _ => _changedProperties.Count > 0);
        }

        [Inject]
        public ICharacteristicLogic CharacteristicLogic { get; set; }

        [Inject]
        public ICharacteristicTagLogic CharacteristicTagLogic { get; set; }

        [Inject]
        public IProjectLogic ProjectLogic { get; set; }

        [Inject]
        public SelectionService SelectionService { get; set; }

        [Inject]
        public ISettingsManager SettingsManager { get; set; }

        [Inject]
        public IDialogService DialogService { get; set; }

        [Inject]
        public IToleranceTableService ToleranceTableService { get; set; }

        public ObservableCollection<Characteristic> SelectedCharacteristics { get; } = new ObservableCollection<Characteristic>();

        public ObservableCollection<Selectable<CharacteristicTag>> SelectedTags { get; } = new ObservableCollection<Selectable<CharacteristicTag>>();

        public ICommand ApplyCommand { get; }

        public ICommand ResetCommand { get; }

        public ValidationResult ValidationResult
        {
            get => _validationResult;
            private set => SetProperty(ref _validationResult, value);
        }

        /// <summary>
        /// A null result, as before the first Validate, counts as no errors.
        /// </summary>
        public bool HasErrors => ValidationResult != null && !ValidationResult.IsValid;

        /// <summary>
        /// Each error message is put on a line of its own.
        /// </summary>
        public string ErrorMessages => ValidationResult == null ? null : string.Join(Environment.NewLine, ValidationResult.Errors.Select(e => e.ErrorMessage));

        public string StampNumber
        {
            get => _stampNumber;
            set => SetChanged(ref _stampNumber, value);
        }

        public string Prefix
        {
            get => _prefix;
            set => SetChanged(ref _prefix, value);
        }

        public string Postfix
        {
            get => _postfix;
            set => SetChanged(ref _postfix, value);
        }

        public string NominalValue
        {
            get => _nominalValue;
            set => SetChanged(ref _nominalValue, value);
        }

        public string UpperTolerance
        {
            get => _upperTolerance;
            set => SetChanged(ref _upperTolerance, value);
        }

        public string LowerTolerance
        {
            get => _lowerTolerance;
            set => SetChanged(ref _lowerTolerance, value);
        }

        public string Fit
        {
            get => _fit;
            set => SetChanged(ref _fit, value);
        }

        public string CountString
        {
            get => _countString;
            set => SetChanged(ref _countString, value);
        }

        public bool? UseToleranceTable
        {
            get => _useToleranceTable;
            set => SetChanged(ref _useToleranceTable, value);
        }

        public Guid? ToleranceTable
        {
            get => _toleranceTable;
            set => SetChanged(ref _toleranceTable, value);
        }

        /// <summary>
        /// A tolerance table applies only to variable characteristics; null while the selection
        /// is mixed.
        /// </summary>
        public bool? CanEditToleranceTable => Common(c => c.IsVariableType);

        /// <summary>
        /// These flags steer NewStampNumberFull: a part that was not edited keeps each
        /// characteristic's own value.
        /// </summary>
        public bool StampNumberChanged => _changedProperties.Contains(nameof(StampNumber));

        public bool PrefixChanged => _changedProperties.Contains(nameof(Prefix));

        public bool PostfixChanged => _changedProperties.Contains(nameof(Postfix));

        public bool TagsChanged => _changedProperties.Contains(nameof(SelectedTags));

        /// <summary>
        /// Empty or unchanged counts are valid; an edited count must be a whole number above zero.
        /// </summary>
        public bool CountIsValid => !_changedProperties.Contains(nameof(CountString)) || (int.TryParse(CountString, out var count) && count > 0);

        /// <summary>
        /// An ISO fit such as H7 or g6 that the tolerance table service can look up.
        /// </summary>
        public bool FitIsValid => string.IsNullOrWhiteSpace(Fit) || ToleranceTableService.IsFit(Fit.Trim());

        /// <summary>
        /// True when another characteristic of the drawing already carries the number that the
        /// edit gives.
        /// </summary>
        public bool StampNumberCollision()
        {
            // The ids of the whole selection are excluded, so the current numbers of the selected
            // characteristics, which the edit replaces, do not count as collisions.
            var exceptIds = SelectedCharacteristics.Select(c => c.Id).ToList();
            return SelectedCharacteristics.Any(c => CharacteristicLogic.StampNumberFullExists(ProjectLogic.GetActive(), NewStampNumberFull(c), exceptIds));
        }

        /// <summary>
        /// True when the edit gives several selected characteristics the same number.
        /// </summary>
        public bool LeadsToDuplicates()
        {
            // Example: three are selected, only Prefix is edited to "A", and their numbers are 5,
            // 5 and 6 with no postfix; this gives "A5", "A5" and "A6", so there are 2 distinct
            // numbers, fewer than 3, and the result is true.
            return SelectedCharacteristics.Select(NewStampNumberFull).Distinct().Count() < SelectedCharacteristics.Count;
        }

        public override void Initialize()
        {
            // The validator is made before the base subscribes the events that show a selection.
            _validator = new CharacteristicDetailsValidator(Localizer, SettingsManager);
            base.Initialize();
            PaneTitle = Localizer.GetLocalizedStringFromResource("UIResources", "CharacteristicDetails");
        }

        protected override void OnCultureChanged(object sender, CultureChangedEventArgs args)
        {
            PaneTitle = Localizer.GetLocalizedStringFromResource("UIResources", "CharacteristicDetails");
            base.OnCultureChanged(sender, args);
        }

        private string NewStampNumberFull(Characteristic characteristic)
        {
            // Example: only Postfix is edited to "b" and the characteristic has prefix "X" and
            // number 12, which gives "X12b"; a null number leaves the middle empty.
            var prefix = PrefixChanged ? Prefix : characteristic.Prefix;
            var number = StampNumberChanged ? StampNumber : characteristic.CharacteristicNumber?.ToString();
            var postfix = PostfixChanged ? Postfix : characteristic.Postfix;
            return $"{prefix}{number}{postfix}";
        }

        private void SetChanged<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            // SetProperty returns false when the value equals the old one, so nothing is recorded.
            // During Load the change is still raised but not recorded. A value set back to the
            // loaded one stays recorded until the next Load.
            if (!SetProperty(ref field, value, propertyName) || _isLoading)
            {
                return;
            }

            _changedProperties.Add(propertyName);
            Validate();
        }

        private void OnTagChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the IsSelected flag of a tag row counts as an edit; other property changes, and
            // any change made during Load, are ignored.
            if (_isLoading || e.PropertyName != nameof(Selectable<CharacteristicTag>.IsSelected))
            {
                return;
            }

            _changedProperties.Add(nameof(SelectedTags));
            Validate();
        }

        private void Validate()
        {
            // The validator reads this view model itself. HasErrors and ErrorMessages are computed
            // from the result, so their change is raised here by hand.
            ValidationResult = _validator.Validate(this);
            OnPropertyChanged(nameof(HasErrors));
            OnPropertyChanged(nameof(ErrorMessages));
            CommandManager.InvalidateRequerySuggested();
        }

        private bool? Common(Func<Characteristic, bool> value)
        {
            // One value remains only when all selected characteristics agree. Mixed values such as
            // true and false give two values and so null, and an empty selection gives no values
            // and also null.
            var values = SelectedCharacteristics.Select(value).Distinct().ToList();
            return values.Count == 1 ? values[0] : (bool?)null;
        }

        private T CommonValue<T>(Func<Characteristic, T> value)
        {
            var values = SelectedCharacteristics.Select(value).Distinct().ToList();
            // A mixed or empty selection gives the default, null for the strings and for Guid?, so
            // the field shows empty.
            return values.Count == 1 ? values[0] : default;
        }

        /// <summary>
        /// Shows the values of the selected characteristics again and forgets the edits.
        /// </summary>
        private void Load()
        {
            _isLoading = true;
            try
            {
                _changedProperties.Clear();
                StampNumber = CommonValue(c => c.CharacteristicNumber?.ToString());
                Prefix = CommonValue(c => c.Prefix);
                Postfix = CommonValue(c => c.Postfix);
                NominalValue = CommonValue(c => c.NominalValue);
                UpperTolerance = CommonValue(c => c.UpperTolerance);
                LowerTolerance = CommonValue(c => c.LowerTolerance);
                Fit = CommonValue(c => c.Fit);
                // Count is cast to int? so that a mixed selection gives null and an empty text
                // rather than "0".
                CountString = CommonValue(c => (int?)c.Count)?.ToString();
                UseToleranceTable = Common(c => c.UseToleranceTable);
                ToleranceTable = CommonValue(c => c.ToleranceTableId);

                // Handlers are taken off the old tag rows before they are dropped, so those rows
                // no longer call OnTagChanged.
                foreach (var tag in SelectedTags)
                {
                    tag.PropertyChanged -= OnTagChanged;
                }

                SelectedTags.Clear();
                var project = ProjectLogic.GetActive();
                if (project != null && SelectedCharacteristics.Any())
                {
                    foreach (var tag in CharacteristicTagLogic.Get(project))
                    {
                        // Each tag row is checked when all selected characteristics carry the tag,
                        // unchecked when none do, and null when only some do.
                        var selectable = new Selectable<CharacteristicTag>(tag)
                        {
                            IsSelected = Common(c => c.TaggedCharacteristics?.Any(t => t.CharacteristicTagId == tag.Id) == true)
                        };
                        selectable.PropertyChanged += OnTagChanged;
                        SelectedTags.Add(selectable);
                    }
                }
            }
            finally
            {
                // The flag is reset in finally, so a throwing logic call does not leave later
                // edits unrecorded.
                _isLoading = false;
            }

            // CanEditToleranceTable depends only on the selection, and no setter raises it, so it
            // is raised here. Validate then runs with no edits recorded, which refreshes the
            // errors and disables both commands.
            OnPropertyChanged(nameof(CanEditToleranceTable));
            Validate();
        }

        /// <summary>
        /// Writes the edited values to every selected characteristic through the logic.
        /// </summary>
        private void Apply()
        {
            // The selection, the edit names, the tags and the values are copied before the run
            // starts, so edits or a new selection made while it runs do not change what is
            // written.
            var characteristics = SelectedCharacteristics.ToList();
            var changed = _changedProperties.ToList();
            // Tag rows with a null, mixed state are left out, so each characteristic keeps the tag
            // as it is.
            var tags = SelectedTags.Where(t => t.IsSelected.HasValue).Select(t => (t.Data, t.IsSelected.Value)).ToList();
            var values = (StampNumber, Prefix, Postfix, NominalValue, UpperTolerance, LowerTolerance, Fit, CountString, UseToleranceTable, ToleranceTable);
            Commander.BeginRun(() =>
            {
                try
                {
                    // Within each characteristic, a property is written only when its name was
                    // recorded as edited.
                    foreach (var characteristic in characteristics)
                    {
                        if (changed.Contains(nameof(StampNumber)))
                            characteristic.CharacteristicNumber = int.Parse(values.StampNumber);
                        if (changed.Contains(nameof(Prefix)))
                            characteristic.Prefix = values.Prefix;
                        if (changed.Contains(nameof(Postfix)))
                            characteristic.Postfix = values.Postfix;
                        if (changed.Contains(nameof(NominalValue)))
                            characteristic.NominalValue = values.NominalValue;
                        if (changed.Contains(nameof(UpperTolerance)))
                            characteristic.UpperTolerance = values.UpperTolerance;
                        if (changed.Contains(nameof(LowerTolerance)))
                            characteristic.LowerTolerance = values.LowerTolerance;
                        if (changed.Contains(nameof(Fit)))
                            characteristic.Fit = values.Fit;
                        // A count that does not parse, such as an empty text, leaves the
                        // characteristic's count as it is.
                        if (changed.Contains(nameof(CountString)) && int.TryParse(values.CountString, out var count))
                            characteristic.Count = count;
                        // A null UseToleranceTable, shown while the selection was mixed, leaves
                        // each characteristic's flag unchanged.
                        if (changed.Contains(nameof(UseToleranceTable)) && values.UseToleranceTable.HasValue)
                            characteristic.UseToleranceTable = values.UseToleranceTable.Value;
                        if (changed.Contains(nameof(ToleranceTable)))
                            characteristic.ToleranceTableId = values.ToleranceTable;

                        CharacteristicLogic.Update(characteristic, true);
                    }

                    // The tags are set once per tag for all characteristics together, after every
                    // characteristic has been updated.
                    if (changed.Contains(nameof(SelectedTags)))
                    {
                        foreach (var (tag, selected) in tags)
                        {
                            CharacteristicTagLogic.ToggleCharacteristicsTag(characteristics, tag, selected);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception ends the run at that point; characteristics updated before it
                    // keep their changes.
                    DialogService.ShowExceptionDialog(ex);
                }
            });
        }

        private void Show(ICollection<Characteristic> characteristics)
        {
            // The collection itself is kept and only its contents are replaced, since the property
            // is get-only and bindings hold that instance.
            SelectedCharacteristics.Clear();
            foreach (var characteristic in characteristics)
            {
                SelectedCharacteristics.Add(characteristic);
            }

            Load();
        }

        private void ShowOnUiThread(ICollection<Characteristic> characteristics)
        {
            // Events may arrive on another thread, and the bound collections must change on the
            // dispatcher thread; without an application dispatcher the work runs directly.
            var dispatcher = System.Windows.Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                Show(characteristics);
            }
            else
            {
                // BeginInvoke queues the call, so the handler returns before the pane changes.
                dispatcher.BeginInvoke(new Action(() => Show(characteristics)));
            }
        }

        public void OnEventHandler(ActiveDocumentChangedEvent e)
        {
            // A document that is not a DocumentVersionViewModel gives null and an empty pane.
            _documentVersion = (e.NewDocument as DocumentVersionViewModel)?.DocumentVersion;
            ShowOnUiThread(_documentVersion == null ? new List<Characteristic>() : SelectionService.GetSelected(_documentVersion));
        }

        public void OnEventHandler(ProjectClosedEvent e)
        {
            _documentVersion = null;
            ShowOnUiThread(new List<Characteristic>());
        }

        public void OnEventHandler(SelectedCharacteristicsChangedEvent e)
        {
            // Selection changes of other drawings, or any change while no drawing is active, are
            // ignored.
            if (_documentVersion == null || e.DocumentVersion?.Id != _documentVersion.Id)
            {
                return;
            }

            ShowOnUiThread(e.SelectedCharacteristics.ToList());
        }

        public void OnEventHandler(CharacteristicsUpdatedEvent e)
        {
            var shownIds = SelectedCharacteristics.Select(c => c.Id).ToList();
            // Only characteristics that the pane shows matter; if none were updated, the pane and
            // any unapplied edits stay as they are.
            var updated = e.Characteristics.Where(c => shownIds.Contains(c.Id)).ToList();
            if (updated.Count == 0)
            {
                return;
            }

            // Updated instances replace the shown ones in place, and the others are kept. Example:
            // the pane shows A and B and the event holds B' and C, so the pane then shows A and
            // B'. The Load that follows drops unapplied edits.
            ShowOnUiThread(SelectedCharacteristics.Select(c => updated.FirstOrDefault(u => u.Id == c.Id) ?? c).ToList());
        }
    }
}
