/*
 * Checks the settings menu view model: the license server host must be a name or address that
 * Uri.CheckHostName recognizes, the port text must parse to an integer from 1 to 65535, the start
 * value must lie in 0..999999, the increment must lie in 1..9999, and the list of aggregated
 * sub-page results must be empty. Each message is built only when its rule fails, from strings in
 * the "SettingsMenu" localization resource.
 */
using System;
using System.Linq;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.Ui.ViewModels.ApplicationSettings;
using FluentValidation;

namespace Telvatec.Syretia.Ui.ViewModels.Validators
{
    /// <summary>Eine Klasse, die einen <see cref="FluentValidation.AbstractValidator{T}"/> für ein <see cref="ApplicationSettingsMenuViewModel"/> kapselt.</summary>
    public class ApplicationSettingMenuValidator: AbstractValidator<ApplicationSettingsMenuViewModel>
    {
        /// <summary>Initialisiert eine neue Instanz von <see cref="ApplicationSettingMenuValidator"/>.</summary>
        /// <param name="localization">Das Localization-Objekt, das verwendet werden soll.</param>
        public ApplicationSettingMenuValidator(ILocalization localization)
        {
            RuleFor(setting => setting.LicenseServerHost)
                .Must((vm, host) => System.Uri.CheckHostName(host) != UriHostNameType.Unknown)
                .WithMessage(_ => localization.GetLocalizedStringFromResource("SettingsMenu", "LicenseHostnameInvalid"));

            // The port is held as text, so it is parsed first; "0" and "65536" fail the range,
            // "8080x" fails parsing, and "65535" passes.
            RuleFor(setting => setting.LicenseServerPort)
                .Must(
                  (vm, port) =>
                      (int.TryParse(port, out var p)) &&
                      (p > 0 && p < 65536)
                )
                .WithMessage(_ => localization.GetLocalizedStringFromResource("SettingsMenu", "LicensePortInvalid"));

            RuleFor(setting => setting.StartValue)
                .InclusiveBetween(0, 999999)
                .WithMessage(x =>
                {
                    var prefixLabel = localization.GetLocalizedStringFromResource("SettingsMenu", "sttgStartValue");
                    var errorMsgTemplate = localization.GetLocalizedStringFromResource("SettingsMenu", "ValErr_MustBeBetweenIncl");
                    // The message is the field label followed by the template filled with {0}=0
                    // and {1}=999999; these literals repeat the InclusiveBetween bounds and must
                    // change with them.
                    return $"{prefixLabel} {string.Format(errorMsgTemplate, 0, 999999)}";
                });

            RuleFor(setting => setting.IncrementStep)
                .InclusiveBetween(1, 9999)
                .WithMessage(x =>
                {
                    var prefixLabel = localization.GetLocalizedStringFromResource("SettingsMenu", "sttgIncrement");
                    var errorMsgTemplate = localization.GetLocalizedStringFromResource("SettingsMenu", "ValErr_MustBeBetweenIncl");
                    return $"{prefixLabel} {string.Format(errorMsgTemplate, 1, 9999)}";
                });


            // The rule looks only at the count, so any entry at all makes the menu invalid; the
            // message then names each entry.
            RuleFor(setting => setting.AggregatedValidationResults.Count)
               .Equal(0)
               .WithMessage(x =>
               {
                   var errorMsgTemplate = localization.GetLocalizedStringFromResource("SettingsMenu", "ValErr_PageHasErrors");
                   // Starting from an empty string and putting a line break before each entry
                   // gives, for an Import and an Admin entry, a message that begins with a line
                   // break and then has one line for each page.
                   return x.AggregatedValidationResults.Aggregate(string.Empty,(s, vm) =>

                   {
                       // The page label is chosen by the entry's runtime type; any other type
                       // falls back to the fixed, unlocalized text "some".
                       var localizedKey = vm switch
                       {
                           ApplicationSettingsImportViewModel _ => localization.GetLocalizedStringFromResource("SettingsMenu", "sttgImport"),
                           ApplicationSettingsAdminViewModel _ => localization.GetLocalizedStringFromResource("SettingsMenu", "sttgAdmin"),
                           ApplicationSettingsAnnotationsViewModel _ => localization.GetLocalizedStringFromResource("SettingsMenu", "sttgAnnotations"),
                           _ => "some"
                       };

                       return s + Environment.NewLine + string.Format(errorMsgTemplate, localizedKey);
                   });
               });

        }
    }
}
