/*
 * Validates the tag settings list as a whole: tags that remain must have unique names and
 * priorities, and no tag may carry its own errors. Each rule targets the view model itself, so
 * failures are reported at list level.
 */
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.Ui.ViewModels.ProjectSettingsMenu;
using FluentValidation;
using System;
using System.Linq;

namespace Telvatec.Syretia.Ui.ViewModels.Validators
{
  public class CharacteristicTagsSettingsItemValidator : AbstractValidator<CharacteristicTagsSettingsItemViewModel>
  {
    public CharacteristicTagsSettingsItemValidator(ILocalization localization)
    {
      this.RuleFor(vm => vm).Cascade(CascadeMode.Continue).Must((vm =>
      {
        // If the group count equals the count of kept tags, there are no duplicates. For example,
        // tags "A", "A", "" and a deleted "B" leave 2 kept tags but only 1 name group, so the rule
        // fails; empty names are left out.
        var pendingDeletionCount = vm.CharacteristicTags.Count(ct => ct.IsDeletionPending || ct.Name.Length == 0);
        return vm.CharacteristicTags.Where(ct => !ct.IsDeletionPending && ct.Name.Length != 0).GroupBy(item => item.Name).Count() == vm.CharacteristicTags.Count - pendingDeletionCount;
      })).WithMessage(msg => localization.GetLocalizedStringFromResource("ProjectSettingsMenu", "ErrorTagSettingsNoDuplicateNames"));

      this.RuleFor(vm => vm).Cascade(CascadeMode.Continue).Must((vm =>
      {
        // Priorities are compared the same way, except that tags with empty names still count.
        var pendingDeletionCount = vm.CharacteristicTags.Count(ct => ct.IsDeletionPending);
        return vm.CharacteristicTags.Where(ct => !ct.IsDeletionPending).GroupBy(item => item.Priority).Count() == vm.CharacteristicTags.Count - pendingDeletionCount;
      })).WithMessage(msg => localization.GetLocalizedStringFromResource("ProjectSettingsMenu", "ErrorTagSettingsNoDuplicatePriorities"));

      // Fails when any sub-item reported errors, and inserts the localized word for a tag into the
      // message.
      this.RuleFor(vm => vm).Cascade(CascadeMode.Continue)
        .Must(vm => !vm.AggregatedValidationResults.Any())
        .WithMessage(msg => string.Format(localization.GetLocalizedStringFromResource("ProjectSettingsMenu", "ErrorTagSettingsInSubItem"), localization.GetLocalizedStringFromResource("CharacteristicDetails", "Tag")));
    }
  }
}
