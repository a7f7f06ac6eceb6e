/*
 * Keeps the characteristic tag view models for the active project, ordered by descending priority,
 * plus a second list that starts with a fixed no-tags entry. ReloadCharacteristicTags rebuilds
 * both lists on Initialize, when tags are updated and when a project opens, and keeps the current
 * selection by tag Id where it can. The selection is mirrored into the settings manager, and
 * whenever no real tag is selected the no-tags entry is reported instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.CrossCutting.Settings;
using Telvatec.Syretia.Logic;
using Telvatec.Syretia.Logic.Events;
using Telvatec.Syretia.Ui.ViewModels.BaseClasses;
using Ninject;

namespace Telvatec.Syretia.Ui.ViewModels
{
    public class CharacteristicTagsViewModel : ViewModel, ISubscriber<CharacteristicTagsUpdatedEvent>, ISubscriber<ProjectOpenedEvent>
    {
        #region Fields

        private CharacteristicTagViewModel _noTagsViewModel;
        private CharacteristicTagViewModel _selectedCharacteristicTag;
        /// <summary>
        /// Same view models as _characteristicTags, with the no-tags entry placed first.
        /// </summary>
        private IReadOnlyList<CharacteristicTagViewModel> _characteristicTagsWithEmptyTag;
        private IReadOnlyList<CharacteristicTagViewModel> _characteristicTags;

        #endregion Fields

        #region Initialize

        /// <inheritdoc/>
        public override void Initialize()
        {
            base.Initialize();
            // The no-tags entry must exist before the first reload, because the selection getter
            // falls back to it.
            _noTagsViewModel = ViewModelFactory.CreateCharacteristicTagViewModel(CreateNoTagsCharacteristicTag(Localization));
            ReloadCharacteristicTags();
        }

        #endregion Initialize

        #region Properties

        [Inject]
        public ICharacteristicTagLogic CharacteristicTagLogic { get; set; }

        [Inject]
        public ILogging Logger { get; set; }

        [Inject]
        public ILocalization Localization { get; set; }

        [Inject]
        public IProjectLogic ProjectLogic { get; set; }

        [Inject]
        public ISettingsManager SettingsManager { get; set; }

        [Inject]
        public IViewModelFactory ViewModelFactory { get; set; }

        public IReadOnlyList<CharacteristicTagViewModel> CharacteristicTagsWithEmptyTag
        {
            get { return _characteristicTagsWithEmptyTag; }

            set
            {
                SetProperty(ref _characteristicTagsWithEmptyTag, value);
            }
        }

        public IReadOnlyList<CharacteristicTagViewModel> CharacteristicTags
        {
            get { return _characteristicTags; }

            set
            {
                SetProperty(ref _characteristicTags, value);
            }
        }

        public CharacteristicTagViewModel SelectedCharacteristicTag
        {
            get
            {
                // With no real tag selected, the no-tags entry is returned instead of null.
                return _selectedCharacteristicTag ?? _noTagsViewModel;
            }

            set
            {
                // Any value is resolved by Id against CharacteristicTags, so a view model from an
                // older list maps to its fresh counterpart. Null or the no-tags entry (Guid.Empty)
                // maps to null unless a loaded tag has that Id. The lookup needs a list already
                // loaded by ReloadCharacteristicTags.
                var viewModelToSet = CharacteristicTags.FirstOrDefault(tvm => tvm.CharacteristicTag.Id == value?.CharacteristicTag?.Id);

                if (SetProperty(ref _selectedCharacteristicTag, viewModelToSet))
                {
                    // Settings receive the underlying tag, or null when no real tag is selected.
                    SettingsManager.SelectedCharacteristicTag.Value = _selectedCharacteristicTag?.CharacteristicTag;
                }
            }
        }

        #endregion Properties

        #region Methods

        public void ReloadCharacteristicTags()
        {
            Logger.Debug($"ReloadCharacteristicTags");
            var activeProject = ProjectLogic.GetActive();
            if (activeProject is null)
            {
                // Without an active project the lists and the selection stay as they were.
                return;
            }

            // On the first reload this is Guid.Empty, the Id of the no-tags entry.
            var selection = SelectedCharacteristicTag?.CharacteristicTag.Id;

            // Higher priority first: priorities 3, 10 and 7 give the order 10, 7, 3.
            var tags = CharacteristicTagLogic.Get(activeProject)
                .OrderByDescending(ct => ct.Priority);

            // Every reload creates new view models and new list instances.
            CharacteristicTags = tags.Select(ViewModelFactory.CreateCharacteristicTagViewModel).ToList();
            CharacteristicTagsWithEmptyTag = new[] { _noTagsViewModel }.Concat(CharacteristicTags).ToList();
            // If the previously selected tag is no longer loaded, nothing matches and the
            // selection falls back to the no-tags entry.
            SelectedCharacteristicTag = CharacteristicTags.FirstOrDefault(t => t.CharacteristicTag.Id == selection);
            if (SelectedCharacteristicTag is null)
            {
                SelectedCharacteristicTag = CharacteristicTags.FirstOrDefault();
                SelectedCharacteristicTag = this._noTagsViewModel;
            }
        }

        public static CharacteristicTag CreateCharacteristicTag(
            ILocalization localization,
            string resourceName,
            string resourceKey,
            int priority = default,
            string friendlyName = "friendlyName",
            string colorString = "#FFFF0000")
        {
            // One localized entry per supported culture, each named from the given resource for
            // that culture and with an empty description.
            var localizedCharacteristicTags = CrossCutting.Common.Localization.SupportedCultures.Select(culture => new LocalizedCharacteristicTag()
            {
                Name = localization.GetLocalizedStringFromResource(resourceName, resourceKey, culture),
                Description = string.Empty,
                LanguageCode = culture.TwoLetterISOLanguageName
            }).ToList();

            // Every tag built here has Guid.Empty as its Id.
            var noTag = new CharacteristicTag()
            {
                Id = Guid.Empty,
                ColorString = colorString,
                FriendlyName = friendlyName,
                Priority = priority,
                LocalizedProperties = localizedCharacteristicTags
            };

            return noTag;
        }

        public static CharacteristicTag CreateNoTagsCharacteristicTag(ILocalization localization)
        {
            // The no-tags entry gets int.MaxValue as its priority, along with its own name,
            // friendly name and color string.
            return CreateCharacteristicTag(localization, "UIResources", "NoTags", int.MaxValue, "NoTags", "#FF000000");
        }

        #endregion Methods

        /// <summary>
        /// Both subscribed events lead to the same full reload.
        /// </summary>
        public void OnEventHandler(CharacteristicTagsUpdatedEvent e)
        {
            ReloadCharacteristicTags();
        }

        public void OnEventHandler(ProjectOpenedEvent e)
        {
            ReloadCharacteristicTags();
        }
    }
}
