/*
 * Checks the admin settings view model. Test plan version attribute keys must be unique regardless
 * of case. Each additional inspection plan attribute key must match a letters, digits and
 * underscore pattern and must not match a key reserved by the Excel characteristic or test plan
 * export attributes.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.Logic.Exporter.Contract;
using FluentValidation;

namespace Telvatec.Syretia.Ui.ViewModels.Validators
{
    /// <summary>Eine Klasse, die einen <see cref="FluentValidation.AbstractValidator{T}"/> für ein <see cref="Telvatec.Syretia.Ui.ViewModels.ApplicationSettings.ApplicationSettingsAdminViewModel"/> kapselt.</summary>
    public class ApplicationSettingsAdminValidator: AbstractValidator<Telvatec.Syretia.Ui.ViewModels.ApplicationSettings.ApplicationSettingsAdminViewModel>
    {
        /// <summary>Initialisiert eine neue Instanz von <see cref="ApplicationSettingsAdminValidator"/>.</summary>
        /// <param name="localization">Das Localization-Objekt, das verwendet werden soll.</param>
        public ApplicationSettingsAdminValidator(ILocalization localization)
        {
            // Each key is lowercased before the duplicate test, so "Name" and "name" count as the
            // same key.
            RuleFor(setting => setting.TestPlanVersionAttributes)
                .Must((settings, attributes) => !attributes.Select(vm => vm.Attribute.Key.ToLower()).ContainsDuplicates())
                .WithMessage(_ => localization.GetLocalizedStringFromResource("SettingsMenu", "AttributesMustBeUnique"));

            // RuleForEach checks every element separately; the pattern needs at least one
            // character, so an empty key or "part-no" fails, and the offending key is passed to
            // the localized message.
            RuleForEach(setting => setting.AdditionalInspectionPlanVersionAttributes)
                .Must(a => Regex.IsMatch(a.Key, "^[a-zA-Z0-9_]+$"))
                .WithMessage((_, x) => localization.GetLocalizedStringFromResource("SettingsMenu", "AttributeKeyOnlyLetters", x.Key));

            // Unlike the uniqueness rule, no lowercasing happens here: each key is compared as it
            // stands against both reserved key sets.
            RuleForEach(setting => setting.AdditionalInspectionPlanVersionAttributes)
                .Must(a =>
                      !ExportInfos.ExcelCharacteristicAttributes.Keys.Any(r => r.Equals(a.Key)) &&
                      !ExportInfos.ExcelTestPlanAttributes.Keys.Any(r => r.Equals(a.Key))
                )
                .WithMessage((_, x) => localization.GetLocalizedStringFromResource("SettingsMenu", "AttributeKeyReserved", x.Key));
        }
    }
}
