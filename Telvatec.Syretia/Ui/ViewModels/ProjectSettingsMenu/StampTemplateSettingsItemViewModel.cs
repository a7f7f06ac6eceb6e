/*
 * Loads the active project's stamp templates into editable view models, lets the user add a
 * template copied from an existing one or toggle a deletion mark, and saves in two separate steps.
 * Initialize must run first; until then ValidateAllProperties returns at once. Every entry goes
 * through Add, so changes to its name or deletion mark re-validate this page and, when
 * CategoryItemViewModel is set, the categories page too. SaveSettingsPre and SaveSettingsPost each
 * re-read the stored ids and report whether any write returned true.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.Logic;
using Telvatec.Syretia.Ui.SharedViewModels;
using Telvatec.Syretia.Ui.ViewModels.BaseClasses;
using Telvatec.Syretia.Ui.ViewModels.Validators;
using Ninject;

namespace Telvatec.Syretia.Ui.ViewModels.ProjectSettingsMenu
{
    /// <summary>
    /// The stamp templates page of the project settings. New and changed templates are written
    /// before the categories (which may point at new ones), deleted ones after them (when no
    /// category points at them any more).
    /// </summary>
    public class StampTemplateSettingsItemViewModel : ValidationViewModelBase
    {
        /// <summary>
        /// Null until Initialize runs; ValidateAllProperties checks this before validating.
        /// </summary>
        private StampTemplateSettingsItemValidator _validator;
        private StampTemplateViewModel _selectedStampTemplate;

        [Inject]
        public ILocalization Localization { get; set; }

        [Inject]
        public IProjectLogic ProjectLogic { get; set; }

        [Inject]
        public IStampTemplateLogic StampTemplateLogic { get; set; }

        [Inject]
        public IViewModelFactory ViewModelFactory { get; set; }

        public ObservableCollection<StampTemplateViewModel> StampTemplateViewModels { get; } = new ObservableCollection<StampTemplateViewModel>();

        public StampTemplateViewModel SelectedStampTemplate
        {
            get => _selectedStampTemplate;
            set => SetProperty(ref _selectedStampTemplate, value);
        }

        /// <summary>
        /// The categories page, whose categories point at the templates.
        /// </summary>
        public CategorySettingsItemViewModel CategoryItemViewModel { get; set; }

        public ICommand AddStampTemplateCommand { get; private set; }

        public ICommand DeleteStampTemplateCommand { get; private set; }

        public override void Initialize()
        {
            base.Initialize();
            _validator = new StampTemplateSettingsItemValidator(Localization);
            foreach (var template in StampTemplateLogic.Get(ProjectLogic.GetActive().Id))
            {
                // Each view model receives the result of ShallowCopy, not the object that Get
                // returned.
                Add(ViewModelFactory.CreateStampTemplateViewModel(template.ShallowCopy()));
            }

            // The copy source is the selected template or, without a selection, the first one; the
            // command's condition keeps First from running on an empty list.
            AddStampTemplateCommand = new DirectCommand(_ =>
            {
                var template = (SelectedStampTemplate ?? StampTemplateViewModels.First()).StampTemplate.ShallowCopy();
                // A fresh id makes SaveSettingsPre add this template instead of updating its
                // source.
                template.Id = Guid.NewGuid();
                foreach (var localizedProperty in template.LocalizedProperties)
                {
                    // Every localized entry gets its own new id, is pointed at the new template
                    // and receives the localized default name, so all languages show the same
                    // placeholder.
                    localizedProperty.Id = Guid.NewGuid();
                    localizedProperty.StampTemplateId = template.Id;
                    localizedProperty.Name = Localization.GetLocalizedStringFromResource("ProjectSettingsMenu", "NewStampTemplate");
                }

                var viewModel = ViewModelFactory.CreateStampTemplateViewModel(template);
                Add(viewModel);
                // Selecting the new entry makes the next add copy it.
                SelectedStampTemplate = viewModel;
                ValidateAllProperties();
            }, _ => StampTemplateViewModels.Any());
            // Toggling means a second delete on the same template clears the mark; the command is
            // enabled only while a template is selected.
            DeleteStampTemplateCommand = new DirectCommand(_ =>
            {
                SelectedStampTemplate.IsDeletionPending = !SelectedStampTemplate.IsDeletionPending;
            }, _ => SelectedStampTemplate != null);
        }

        private void Add(StampTemplateViewModel template)
        {
            template.ValidationChanged += OnTemplateValidationChanged;
            template.PropertyChanged += OnTemplatePropertyChanged;
            StampTemplateViewModels.Add(template);
        }

        private void OnTemplateValidationChanged(ValidationViewModelBase template)
        {
            ValidateSubItems(template);
            ValidateAllProperties();
        }

        private void OnTemplatePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The categories page is also re-validated, because its categories refer to templates
            // by id and a rename or deletion mark can change its result.
            if (e.PropertyName is nameof(StampTemplateViewModel.Name) or nameof(StampTemplateViewModel.IsDeletionPending))
            {
                ValidateAllProperties();
                CategoryItemViewModel?.ValidateAllProperties();
            }
        }

        /// <summary>
        /// The categories of the categories page that use the template.
        /// </summary>
        public IEnumerable<SpecialCategory> GetAssignedCategories(StampTemplateViewModel stampTemplate)
        {
            // Without a categories page the result is empty; otherwise it holds every category
            // whose LastlyAssignedStampTemplateId equals the template's id, so a template no
            // category uses yields an empty list.
            return CategoryItemViewModel?.Categories
                       .Where(c => c.LastlyAssignedStampTemplateId == stampTemplate.StampTemplate.Id)
                       .Select(c => c.SpecialCategory)
                       .ToList()
                   ?? new List<SpecialCategory>();
        }

        public override void ValidateAllProperties()
        {
            if (_validator == null)
            {
                return;
            }

            ValidationResult = _validator.Validate(this);
            AggregatedErrorMessages = GetAggregatedErrorMessages(true);
            base.ValidateAllProperties();
        }

        /// <summary>
        /// Adds the new templates and updates the changed ones. Returns true if any was written.
        /// </summary>
        public bool SaveSettingsPre()
        {
            // The stored ids are read at save time, so any template that is not yet stored is
            // added and every other one is updated.
            var projectId = ProjectLogic.GetActive().Id;
            var existingIds = StampTemplateLogic.Get(projectId).Select(t => t.Id).ToList();
            var changed = false;
            foreach (var template in StampTemplateViewModels.Where(t => !t.IsDeletionPending))
            {
                template.Apply();
                // The non-short-circuit |= still runs the write for each template after one has
                // returned true; changed stays true once any write reported it.
                changed |= existingIds.Contains(template.StampTemplate.Id)
                    ? StampTemplateLogic.Update(template.StampTemplate, false)
                    : StampTemplateLogic.Add(template.StampTemplate, projectId, false);
            }

            return changed;
        }

        /// <summary>
        /// Deletes the templates marked for deletion. Returns true if any was deleted.
        /// </summary>
        public bool SaveSettingsPost()
        {
            // The stored ids are read again here, so a marked template that was never saved is
            // skipped instead of deleted.
            var existingIds = StampTemplateLogic.Get(ProjectLogic.GetActive().Id).Select(t => t.Id).ToList();
            var changed = false;
            // ToList evaluates the filter completely before the first Delete runs.
            foreach (var template in StampTemplateViewModels.Where(t => t.IsDeletionPending && existingIds.Contains(t.StampTemplate.Id)).ToList())
            {
                changed |= StampTemplateLogic.Delete(template.StampTemplate, false);
            }

            return changed;
        }
    }
}
