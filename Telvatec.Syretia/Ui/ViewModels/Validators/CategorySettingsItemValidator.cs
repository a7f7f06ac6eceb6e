/*
 * Validates a category settings view model: the view model as a whole must have no repeated
 * category names and no aggregated sub-item errors. Each stamp template may not be pending
 * deletion while categories still use it, and the message for that case names the categories.
 */
using System;
using System.Linq;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.Logic;
using FluentValidation;

namespace Telvatec.Syretia.Ui.ViewModels.Validators
{
    public class CategorySettingsItemValidator : AbstractValidator<ProjectSettingsMenu.CategorySettingsItemViewModel>
    {
        public CategorySettingsItemValidator(CrossCutting.Common.ILocalization localization)
        {
            // Continue lets both checks on the view model run and report, even when the first one
            // fails. For example, names A, A, B give two groups against three items, so the
            // duplicate check fails.
            RuleFor(vm => vm).Cascade(CascadeMode.Continue)
                .Must(vm => vm.Categories.GroupBy(item => item.Name, item => item).Count() == vm.Categories.Count)
                .WithMessage(x => localization.GetLocalizedStringFromResource("ProjectSettingsMenu", "ErrorTagSettingsNoDuplicateNames"))
                .Must(vm => !vm.AggregatedValidationResults.Any())
                .WithMessage(msg =>
                {
                    var category = localization.GetLocalizedStringFromResource("ProjectSettingsMenu", "Categories");
                    return string.Format(localization.GetLocalizedStringFromResource("ProjectSettingsMenu", "ErrorTagSettingsInSubItem"), category);
                });
            // A template passes unless it is pending deletion while GetAssignedCategories still
            // returns assigned categories.
            RuleForEach(vm => vm.StampTemplatesSettingsViewModel.StampTemplateViewModels)
                .Must((vm, stampTemplate) => !stampTemplate.IsDeletionPending ||
                                             vm.StampTemplatesSettingsViewModel.GetAssignedCategories(stampTemplate).IsNullOrEmpty())
                .WithMessage((vm, stampTemplate) =>
                {
                    // Quotes, deduplicates and sorts the names for the message. A null category
                    // list becomes an empty joined string.
                    var categories = vm.StampTemplatesSettingsViewModel.GetAssignedCategories(stampTemplate)?.WhereNotNull().Select(x => "'" + x.GetLocalizedProperties()?.Name + "'").WhereNotNull().Distinct().OrderBy(x => x).ToArray();
                    return string.Format(localization.GetLocalizedStringFromResource("ProjectSettingsMenu", "ErrorCategoryWithDeletedStampTemplate"), 
                                            "'" + stampTemplate.Name + "'", 
                                            string.Join(", ", categories ?? Array.Empty<string>()));
                });
        }
    }
}
