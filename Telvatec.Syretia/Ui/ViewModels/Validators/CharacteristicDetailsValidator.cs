/*
 * Runs FluentValidation rules over the characteristic details view model, with each error text
 * taken from the CharacteristicDetails localization resources. Stamp number checks are staged: the
 * parse check runs first, then the collision and duplicate checks as its dependent rules.
 */
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataClasses;
using Telvatec.Syretia.CrossCutting.Settings;
using Telvatec.Syretia.Ui.ViewModels.BaseClasses;
using FluentValidation;
using System;
using System.Linq;

namespace Telvatec.Syretia.Ui.ViewModels.Validators
{
  public class CharacteristicDetailsValidator : AbstractValidator<CharacteristicDetailsViewModel>
  {
    public CharacteristicDetailsValidator(ILocalization localization ,ISettingsManager settingsManager)
    {
      // Only an edited stamp number has to parse as an int, so "12" passes and "12a" fails, while
      // an unchanged value passes whatever it holds.
      this.RuleFor(vm => vm.StampNumber).Must(((vm, number) =>
      {
        if(vm.StampNumberChanged)
            return int.TryParse(number, out var result);

        return true;
      }))
      .When(vm => vm.SelectedCharacteristics.Any())
      .WithMessage(x => localization.GetLocalizedStringFromResource("CharacteristicDetails", "StampNumberMustNotBeEmpty"))
      .DependentRules(() =>
      {
        // These run only when the parse rule reports no failure and the number, prefix or postfix
        // has changed; the collision and duplicate tests themselves are computed by the view
        // model.
        this.RuleFor(vm => vm.StampNumber).Must(((vm, num) => !vm.StampNumberCollision()))
        .When(vm => vm.StampNumberChanged || vm.PrefixChanged || vm.PostfixChanged)
        .WithMessage(x => localization.GetLocalizedStringFromResource("CharacteristicDetails", "StampNumberAlreadyExists"));

        this.RuleFor(vm => vm.StampNumber).Must(((vm, num) => !vm.LeadsToDuplicates()))
        .When(vm => vm.StampNumberChanged || vm.PrefixChanged || vm.PostfixChanged)
        .WithMessage(x => localization.GetLocalizedStringFromResource("CharacteristicDetails", "StampRenumberDuplicates"));
      });
      // Must always fails, so each message appears exactly when the view model marks its count or
      // fit invalid; a blank fit is never flagged.
      this.RuleFor(vm => vm.CountString).Must((a => false)).When(x => !x.CountIsValid).WithMessage(x => localization.GetLocalizedStringFromResource("CharacteristicDetails", "CountMustBeGreaterThanZero"));
      this.RuleFor(vm => vm.Fit).Must((a => false)).When(x => !x.FitIsValid && !string.IsNullOrWhiteSpace(x.Fit)).WithMessage(x => localization.GetLocalizedStringFromResource("CharacteristicDetails", "FitIsInvalid"));

      // Counts every tag whose IsSelected is not false, so two selected tags fail unless the
      // settings allow multiple tags.
      this.RuleFor(vm => vm.SelectedTags)
        .Must(tags => tags.Count(t => t.IsSelected != false) <= 1)
        .When(vm => vm.TagsChanged && !settingsManager.Settings.AllowMultipleCharacteristicTags)
        .WithMessage(x => localization.GetLocalizedStringFromResource("CharacteristicDetails", "TooManyTags"));

      this.RuleFor(vm => vm.NominalValue).Must((value => AngleConverter.CanConvertFromAngle(value))).WithMessage(x => localization.GetLocalizedStringFromResource("CharacteristicDetails", "InvalidNumber"));
      this.RuleFor(vm => vm.UpperTolerance).Must((value => AngleConverter.CanConvertFromAngle(value))).WithMessage(x => localization.GetLocalizedStringFromResource("CharacteristicDetails", "InvalidNumber"));
      this.RuleFor(vm => vm.LowerTolerance).Must((value => AngleConverter.CanConvertFromAngle(value))).WithMessage(x => localization.GetLocalizedStringFromResource("CharacteristicDetails", "InvalidNumber"));

      // A null table passes and only Guid.Empty is rejected, and only while the table is both
      // editable and in use.
      this.RuleFor(vm => vm.ToleranceTable)
        .Must((value => value == null || value != Guid.Empty))
        .When(vm => vm.CanEditToleranceTable == true && vm.UseToleranceTable == true)
        .WithMessage(x => localization.GetLocalizedStringFromResource("CharacteristicDetails", "InvalidToleranceTable"));
    }
  }
}
