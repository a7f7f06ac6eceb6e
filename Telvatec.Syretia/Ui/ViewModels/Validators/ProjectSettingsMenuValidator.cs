/*
 * Stops the project settings menu from validating while any of its three child pages (tags,
 * categories, stamp templates) reports errors, and gives one localized message per failing page.
 * Each message puts the page's localized name into a shared "page has errors" format string.
 */
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.Ui.ViewModels.ProjectSettingsMenu;
using FluentValidation;

namespace Telvatec.Syretia.Ui.ViewModels.Validators
{
    /// <summary>
    /// Class for validation of project settings menu's ViewModels
    /// </summary>
    /// <seealso cref="FluentValidation.AbstractValidator{ProjectSettingsMenuViewModel}" />
    public class ProjectSettingsMenuValidator : AbstractValidator<ProjectSettingsMenuViewModel>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectSettingsMenuValidator"/> class.
        /// </summary>
        /// <param name="localization">The localization manager that gets injected.</param>
        public ProjectSettingsMenuValidator(ILocalization localization)
        {
            // The rule targets the whole view model rather than one property, so each Must reads a
            // child page's HasErrors flag; Cascade Continue keeps checking after a failure, so if
            // tags and stamp templates both have errors the user gets two messages.
            RuleFor(setting => setting)
                .Cascade(CascadeMode.Continue)
                .Must(vm => !vm.CharacteristicTagsSettingsItemViewModel.HasErrors)
                .WithMessage(msg => {
                    // The message factory runs only when the Must before it fails, so the resource
                    // lookups happen only for failing pages.
                    var invalidSettings = localization.GetLocalizedStringFromResource("ProjectSettingsMenu", "Tags");
                    return string.Format(localization.GetLocalizedStringFromResource("SettingsMenu", "ValErr_PageHasErrors"), invalidSettings);
                })
                .Must(vm => !vm.CategorySettingsItemViewModel.HasErrors)
                .WithMessage(msg => {
                    var invalidSettings = localization.GetLocalizedStringFromResource("ProjectSettingsMenu", "Categories");
                    return string.Format(localization.GetLocalizedStringFromResource("SettingsMenu", "ValErr_PageHasErrors"), invalidSettings);
                })
                .Must(vm => !vm.StampTemplateSettingsItemViewModel.HasErrors)
                .WithMessage(msg => {
                    var invalidSettings = localization.GetLocalizedStringFromResource("ProjectSettingsMenu", "StampTemplates");
                    return string.Format(localization.GetLocalizedStringFromResource("SettingsMenu", "ValErr_PageHasErrors"), invalidSettings);
                });
        }
    }
}
