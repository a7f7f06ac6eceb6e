/*
 * Builds one SpecialCategoryViewModel for each special category of the active project in
 * Initialize and keeps the page's validation current. Any change to a category, whether of its
 * validation or of its properties, revalidates the page, and a property change also revalidates
 * the stamp templates page. SaveSettings applies each row and then passes all categories to one
 * Update call. Validation does nothing until Initialize has built the validator and
 * StampTemplatesSettingsViewModel has been assigned.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.Logic;
using Telvatec.Syretia.Ui.ViewModels.BaseClasses;
using Telvatec.Syretia.Ui.ViewModels.Validators;
using Ninject;

namespace Telvatec.Syretia.Ui.ViewModels.ProjectSettingsMenu
{
    /// <summary>
    /// The categories page of the project settings: names, priorities and stamp templates of the
    /// special categories of the open project.
    /// </summary>
    public class CategorySettingsItemViewModel : ValidationViewModelBase
    {
        /// <summary>
        /// Created in Initialize, because it needs the injected Localization, which property
        /// injection sets only after construction.
        /// </summary>
        private CategorySettingsItemValidator _validator;

        [Inject]
        public ILocalization Localization { get; set; }

        [Inject]
        public IProjectLogic ProjectLogic { get; set; }

        [Inject]
        public ISpecialCategoryLogic SpecialCategoryLogic { get; set; }

        [Inject]
        public IViewModelFactory ViewModelFactory { get; set; }

        public ObservableCollection<SpecialCategoryViewModel> Categories { get; } = new ObservableCollection<SpecialCategoryViewModel>();

        /// <summary>
        /// The stamp templates page; a category must not keep a template that is deleted there.
        /// </summary>
        public StampTemplateSettingsItemViewModel StampTemplatesSettingsViewModel { get; set; }

        public override void Initialize()
        {
            base.Initialize();
            _validator = new CategorySettingsItemValidator(Localization);
            // Requires an active project, since GetActive is dereferenced without a check.
            foreach (var category in SpecialCategoryLogic.GetList(ProjectLogic.GetActive().Id))
            {
                var viewModel = ViewModelFactory.CreateSpecialCategoryViewModel(category);
                // Both handlers revalidate the whole page whenever this row changes.
                viewModel.ValidationChanged += OnCategoryValidationChanged;
                viewModel.PropertyChanged += OnCategoryPropertyChanged;
                Categories.Add(viewModel);
            }
        }

        private void OnCategoryValidationChanged(ValidationViewModelBase category)
        {
            // The changed category goes to ValidateSubItems before the page itself is validated
            // again.
            ValidateSubItems(category);
            ValidateAllProperties();
        }

        private void OnCategoryPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ValidateAllProperties();
            // A template pending deletion may be free now that a category has another one.
            StampTemplatesSettingsViewModel?.ValidateAllProperties();
        }

        public override void ValidateAllProperties()
        {
            // Returns without a result until the validator and the stamp templates page both
            // exist, so events that arrive earlier change nothing.
            if (_validator == null || StampTemplatesSettingsViewModel == null)
            {
                return;
            }

            // The new result is stored and the aggregated messages are rebuilt from it before the
            // base validation runs.
            ValidationResult = _validator.Validate(this);
            AggregatedErrorMessages = GetAggregatedErrorMessages(true);
            base.ValidateAllProperties();
        }

        public void SaveSettings()
        {
            foreach (var category in Categories)
            {
                // Apply runs on every row before the list of SpecialCategory objects is handed to
                // Update in a single call.
                category.Apply();
            }

            SpecialCategoryLogic.Update(Categories.Select(c => c.SpecialCategory).ToList());
        }
    }
}
