/*
 * Keeps the special categories of the active project as view models in two lists: a plain list,
 * and one that starts with a localized "no category" entry. Project-opened, category-added and
 * categories-updated events all rebuild both lists from the category logic. The selection in the
 * extended list is not held here. It is stored in the settings manager as a category model and
 * looked up again by Id on each read, so it survives reloads.
 */
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.CrossCutting.Settings;
using Telvatec.Syretia.Logic;
using Telvatec.Syretia.Logic.Events;
using Telvatec.Syretia.Ui.ViewModels.BaseClasses;
using Ninject;
using System.Collections.Generic;
using System.Linq;

namespace Telvatec.Syretia.Ui.ViewModels
{
    public class SpecialCategoriesViewModel : ViewModel,
        ISubscriber<SpecialCategoryAddedEvent>,
        ISubscriber<SpecialCategoriesUpdatedEvent>,
        ISubscriber<ProjectOpenedEvent>
    {
        [Inject]
        public IViewModelFactory ViewModelFactory { get; set; }
        [Inject]
        public ILogging Logger { get; set; }
        [Inject]
        public ILocalization Localizer { get; set; }
        [Inject]
        public ISpecialCategoryLogic SpecialCategoryLogic { get; set; }
        [Inject]
        public ISettingsManager SettingsManager { get; set; }
        [Inject]
        public IProjectLogic ProjectLogic { get; set; }

        /// <summary>
        /// Holds the same items as _categories with the "no category" entry placed first. It stays
        /// null until the first reload that finds an active project.
        /// </summary>
        private IReadOnlyList<SpecialCategoryViewModel> _categories;
        private IReadOnlyList<SpecialCategoryViewModel> _categoriesExt;

        public IReadOnlyList<SpecialCategoryViewModel> Categories
        {
            get => _categories;
            set => SetProperty(ref _categories, value);
        }

        public IReadOnlyList<SpecialCategoryViewModel> CategoriesExt
        {
            get => _categoriesExt;
            private set => SetProperty(ref _categoriesExt, value);
        }

        public SpecialCategoryViewModel SelectedCategoryExt
        {
            // The stored selection is matched by Id, so a category object that was reloaded still
            // matches. If nothing matches, the getter falls back to the first entry, which is
            // the "no category" entry. First throws if CategoriesExt is empty, and the getter
            // fails if CategoriesExt is still null because no reload has run.
            get => CategoriesExt.FirstOrDefault(c => c.SpecialCategory.Id == SettingsManager.SelectedSpecialCategory.Value?.Id) ?? CategoriesExt.First();
            set
            {
                // Stores the model rather than the view model; a null value clears the stored
                // selection.
                SettingsManager.SelectedSpecialCategory.Value = value?.SpecialCategory;
                OnPropertyChanged(nameof(SelectedCategoryExt));
            }
        }

        internal void ReloadCategories()
        {
            Logger.Debug();
            var project = ProjectLogic.GetActive();
            // Without an active project, both lists keep their previous contents.
            if (project is null) { return; }

            var categories = SpecialCategoryLogic.GetList(project.Id);

            // Each category becomes a new view model from the factory, so every reload replaces
            // all view model instances.
            Categories = categories.Select(ViewModelFactory.CreateSpecialCategoryViewModel).ToList();
            // Example: categories A and B give a CategoriesExt of "no category", A, B, in that
            // order.
            CategoriesExt = new List<SpecialCategoryViewModel> { CreateDummySpecialCategory() }.Concat(Categories).ToList();
        }

        public SpecialCategoryViewModel CreateDummySpecialCategory()
        {
            // Builds one localized entry per supported culture, each with the "NoCategory"
            // resource text in that culture and that culture's two-letter language code. Two
            // supported cultures therefore give two entries.
            var localizedProperties = new System.Collections.ObjectModel.Collection<LocalizedSpecialCategory>();
            Localization.SupportedCultures.ForEach(culture =>
            {
                var localized = new LocalizedSpecialCategory()
                {
                    Name = Localizer.GetLocalizedStringFromResource("UIResources", "NoCategory", culture),
                    Description = string.Empty,
                    LanguageCode = culture.TwoLetterISOLanguageName
                };
                localizedProperties.Add(localized);
            });
            // The model is created fresh on every call and is not taken from the category logic.
            var specialCategory = new SpecialCategory
            {
                Id = System.Guid.Empty,
                FriendlyName = "friendlyName",
                Priority = 1,
                LocalizedProperties = localizedProperties
            };
            return ViewModelFactory.CreateSpecialCategoryViewModel(specialCategory);
        }

        public void OnEventHandler(ProjectOpenedEvent e)
        {
            ReloadCategories();
        }

        public void OnEventHandler(SpecialCategoryAddedEvent e)
        {
            ReloadCategories();
        }

        /// <summary>
        /// Every subscribed event leads to the same full rebuild, and no handler reads its event
        /// data.
        /// </summary>
        public void OnEventHandler(SpecialCategoriesUpdatedEvent e)
        {
            ReloadCategories();
        }
    }
}
