using Telvatec.Syretia.CrossCutting.Common;
using FluentValidation;
using System.Linq;

namespace Telvatec.Syretia.Ui.ViewModels.Validators
{
    /// <summary>Eine Klasse, die einen <see cref="AbstractValidator{T}"/> für ein <see cref="Telvatec.Syretia.Ui.ViewModels.ApplicationSettings.ApplicationSettingsImportViewModel"/> kapselt.</summary>
    public class ApplicationSettingsImportValidator: AbstractValidator<Telvatec.Syretia.Ui.ViewModels.ApplicationSettings.ApplicationSettingsImportViewModel>
    {
        /// <summary>Initialisiert eine neue Instanz von <see cref="ApplicationSettingsImportValidator"/>.</summary>
        /// <param name="localization">Das <see cref="ILocalization"/>-Objekt, das verwendet werden soll.</param>
        public ApplicationSettingsImportValidator(ILocalization localization)
        {
            // The rule targets the whole view model. StopOnFirstFailure skips the page-error check
            // below while any IcpId is still ambiguous, so only one message is shown at a time.
            RuleFor(setting => setting)
            .Cascade(CascadeMode.StopOnFirstFailure)
            .Must(vm =>
            {
                var list = vm.IdItems;

                // group all items by the IcpId, count them - if every value is 1, the stored IcpIds are unique throughout all assignments
                var distinctIcpIdCount = list
                    .GroupBy(item => item.IcpId, item => item)
                    .Count();

                // The number of groups equals the item count only if every IcpId occurs once. For
                // example, ids 2, 3, 3 give two groups for three items and the check fails. An
                // empty list passes.
                return distinctIcpIdCount == list.Count;
            })
            .WithMessage(x =>
            {
                // The localized column header is put into the message so the user can see which
                // column holds the duplicate.
                var assgnCol1 = localization.GetLocalizedStringFromResource("SettingsMenu", "sttgImportAssgnCol1");

                return string.Format(
                    localization.GetLocalizedStringFromResource("SettingsMenu", "ValErr_AmbiguousIcpId"),
                    assgnCol1);
            })
            .Must(vm => !vm.AggregatedValidationResults.Any())
            .WithMessage(x => localization.GetLocalizedStringFromResource("SettingsMenu", "ValErr_IcpListErrors"));
        }
    }
}
