/*
 * Loads the active project's characteristic tags into editable view models, lets the user add tags
 * or toggle their deletion mark, and writes the outcome in SaveSettings. Initialize must run
 * first, because it creates the validator and builds the commands. Every entry goes through Add,
 * which subscribes this page to the entry's validation and property changes, so edits to any tag
 * re-run the page's validation. SaveSettings compares each entry with the ids stored for the
 * project at save time, which decides between delete, update and add.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.Logic;
using Telvatec.Syretia.Ui.SharedViewModels;
using Telvatec.Syretia.Ui.ViewModels.BaseClasses;
using Telvatec.Syretia.Ui.ViewModels.Validators;
using Ninject;

namespace Telvatec.Syretia.Ui.ViewModels.ProjectSettingsMenu
{
    /// <summary>
    /// The tags page of the project settings: the tags of the open project, new ones and those
    /// marked for deletion. Nothing is written before SaveSettings.
    /// </summary>
    public class CharacteristicTagsSettingsItemViewModel : ValidationViewModelBase
    {
        /// <summary>
        /// Null until Initialize runs, so a ValidateAllProperties call before then sets
        /// ValidationResult to null instead of failing.
        /// </summary>
        private CharacteristicTagsSettingsItemValidator _validator;
        private CharacteristicTagViewModel _selectedCharacteristicTag;

        [Inject]
        public ILocalization Localization { get; set; }

        [Inject]
        public IProjectLogic ProjectLogic { get; set; }

        [Inject]
        public ICharacteristicTagLogic CharacteristicTagLogic { get; set; }

        [Inject]
        public IViewModelFactory ViewModelFactory { get; set; }

        public ObservableCollection<CharacteristicTagViewModel> CharacteristicTags { get; } = new ObservableCollection<CharacteristicTagViewModel>();

        public CharacteristicTagViewModel SelectedCharacteristicTag
        {
            get => _selectedCharacteristicTag;
            set => SetProperty(ref _selectedCharacteristicTag, value);
        }

        public ICommand AddTagCommand { get; private set; }

        public ICommand DeleteTagCommand { get; private set; }

        public override void Initialize()
        {
            base.Initialize();
            _validator = new CharacteristicTagsSettingsItemValidator(Localization);
            foreach (var tag in CharacteristicTagLogic.Get(ProjectLogic.GetActive()))
            {
                Add(ViewModelFactory.CreateCharacteristicTagViewModel(tag));
            }

            // The new tag goes after all others: priorities 1 and 3 give 4, and an empty list
            // gives 0 + 1 = 1 through DefaultIfEmpty.
            AddTagCommand = new DirectCommand(_ =>
            {
                var priority = CharacteristicTags.Select(t => t.Priority).DefaultIfEmpty(0).Max() + 1;
                var tag = CharacteristicTagsViewModel.CreateCharacteristicTag(Localization, "ProjectSettingsMenu", "NewTag", priority, "NewTag");
                // A fresh id is never among the stored ids, so SaveSettings adds this tag rather
                // than updating one.
                tag.Id = Guid.NewGuid();
                Add(ViewModelFactory.CreateCharacteristicTagViewModel(tag));
                // Add only subscribes and appends, so the page is validated here to take the new
                // entry into account.
                ValidateAllProperties();
            });
            // Toggling means a second delete on the same tag clears the mark; the tag stays listed
            // until SaveSettings, and the command is enabled only while a tag is selected.
            DeleteTagCommand = new DirectCommand(_ =>
            {
                SelectedCharacteristicTag.IsDeletionPending = !SelectedCharacteristicTag.IsDeletionPending;
            }, _ => SelectedCharacteristicTag != null);
            ValidateAllProperties();
        }

        private void Add(CharacteristicTagViewModel tag)
        {
            tag.ValidationChanged += OnTagValidationChanged;
            tag.PropertyChanged += OnTagPropertyChanged;
            CharacteristicTags.Add(tag);
        }

        private void OnTagValidationChanged(ValidationViewModelBase tag)
        {
            // The changed tag's own result is gathered first, so that the page validation that
            // follows sees it.
            ValidateSubItems(tag);
            ValidateAllProperties();
        }

        private void OnTagPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only these three properties affect page validation; other property changes of a tag
            // do not trigger it.
            if (e.PropertyName is nameof(CharacteristicTagViewModel.Name) or nameof(CharacteristicTagViewModel.Priority) or nameof(CharacteristicTagViewModel.IsDeletionPending))
            {
                ValidateAllProperties();
            }
        }

        public override void ValidateAllProperties()
        {
            // The aggregated messages are built after ValidationResult is set, so they include
            // this run's result.
            ValidationResult = _validator?.Validate(this);
            AggregatedErrorMessages = GetAggregatedErrorMessages(true);
            base.ValidateAllProperties();
        }

        /// <summary>
        /// Deletes the tags marked for deletion and adds or updates the others.
        /// </summary>
        public void SaveSettings()
        {
            var project = ProjectLogic.GetActive();
            // Ids are read from storage at save time and not from the list, so tags added in this
            // session count as new.
            var existingIds = CharacteristicTagLogic.Get(project).Select(t => t.Id).ToList();
            foreach (var tag in CharacteristicTags)
            {
                var exists = existingIds.Contains(tag.CharacteristicTag.Id);
                if (tag.IsDeletionPending)
                {
                    // A tag added in this session and then marked is never stored, so it is simply
                    // dropped.
                    if (exists)
                    {
                        CharacteristicTagLogic.Delete(tag.CharacteristicTag, true);
                    }

                    continue;
                }

                // Apply runs on each kept entry before its CharacteristicTag is handed to Update
                // or Add.
                tag.Apply();
                if (exists)
                {
                    CharacteristicTagLogic.Update(tag.CharacteristicTag, true);
                }
                else
                {
                    CharacteristicTagLogic.Add(tag.CharacteristicTag, project, true);
                }
            }
        }
    }
}
