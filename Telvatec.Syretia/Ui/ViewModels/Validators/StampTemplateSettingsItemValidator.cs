/*
 * Validates the stamp template settings view model with two FluentValidation rules built in the
 * constructor from localized messages. The first rule checks the whole view model: names must be
 * unique among kept templates, and no sub-item may carry validation errors. The second rule checks
 * each template and blocks deleting one that categories still use.
 */
using System;
using System.Linq;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.Logic;
using Telvatec.Syretia.Ui.ViewModels.ProjectSettingsMenu;
using FluentValidation;

namespace Telvatec.Syretia.Ui.ViewModels.Validators
{
    public class StampTemplateSettingsItemValidator : AbstractValidator<StampTemplateSettingsItemViewModel>
    {
        /// <summary>
        /// Templates that are pending deletion or have an empty name are ignored by the duplicate
        /// check, which compares the count of kept templates with the count of distinct kept names.
        /// For example, names "A", "A", "B" and "" give 3 kept templates but 2 names, so it fails.
        /// Names are grouped with the default string comparer, so "a" and "A" count as different.
        /// </summary>
        public StampTemplateSettingsItemValidator(ILocalization localization)
        {
            // Continue lets both checks run, so duplicate names and sub-item errors are reported
            // together.
            this.RuleFor(vm => vm).Cascade(CascadeMode.Continue)
                .Must(vm => vm.StampTemplateViewModels.Count - vm.StampTemplateViewModels.Count(ct => ct.IsDeletionPending || ct.Name.Length == 0) ==
                            vm.StampTemplateViewModels
                                .Where(ct => !ct.IsDeletionPending && ct.Name.Length > 0)
                                .GroupBy(item => item.Name, item => item).Count())
                .WithMessage(localization.GetLocalizedStringFromResource("ProjectSettingsMenu", "ErrorTagSettingsNoDuplicateNames"))
                .Must(vm => !vm.AggregatedValidationResults.Any())
                .WithMessage(msg =>
            {
                // This localized section label fills the placeholder of the sub-item error
                // message.
                var localizedRadiusGroup = localization.GetLocalizedStringFromResource("ProjectSettingsMenu", "StampTemplates");
                return string.Format(localization.GetLocalizedStringFromResource("ProjectSettingsMenu", "ErrorTagSettingsInSubItem"), localizedRadiusGroup);
            });

            // Templates not pending deletion always pass; one pending deletion fails only while a
            // category still uses it.
            this.RuleForEach(vm => vm.StampTemplateViewModels)
                .Must((vm, stampTemplate) =>
                    !stampTemplate.IsDeletionPending || vm.GetAssignedCategories(stampTemplate).IsNullOrEmpty())
                .WithMessage((vm, stampTemplate) =>
                {
                    // A null category list yields an empty list; names are quoted, deduplicated
                    // and sorted.
                    var categoryNames = vm.GetAssignedCategories(stampTemplate)
                        ?.WhereNotNull()
                        .Select(x => $"'{x.GetLocalizedProperties()?.Name}'")
                        .WhereNotNull()
                        .Distinct()
                        .OrderBy(x => x)
                        .ToArray();
                    // For template X used by categories B and A, this gives "'X'" and "'A', 'B'".
                    return string.Format(localization.GetLocalizedStringFromResource("ProjectSettingsMenu", "ErrorCategoryWithDeletedStampTemplate"),
                        $"'{stampTemplate.Name}'", string.Join(", ", categoryNames ?? Array.Empty<string>()));
                });
        }
    }
}
