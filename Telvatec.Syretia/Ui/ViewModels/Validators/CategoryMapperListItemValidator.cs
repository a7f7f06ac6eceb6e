using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.Ui.ViewModels.ApplicationSettings;
using FluentValidation;

namespace Telvatec.Syretia.Ui.ViewModels.Validators
{
    /// <summary>Eine Klasse, die einen <see cref="AbstractValidator{T}"/> für ein <see cref="CategoryMapperListItemViewModel"/> kapselt.</summary>
    public class CategoryMapperListItemValidator: AbstractValidator<CategoryMapperListItemViewModel>
    {
        /// <summary>the minimal allowed value for <see cref="CategoryMapperListItemViewModel.IcpId"/>.</summary>
        private const int MinId = 2;

        /// <summary>Initialisiert eine neue Instanz von <see cref="CategoryMapperListItemValidator"/>.</summary>
        /// <param name="localization">Das <see cref="ILocalization"/>-Objekt, das verwendet werden soll.</param>
        public CategoryMapperListItemValidator(ILocalization localization)
        {
            // Disabled rows are never checked. An enabled row needs an IcpId of at least MinId, so
            // with MinId = 2 the values 0 and 1 are rejected.
            RuleFor(item => item)
            .Must(item => !item.IsEnabled || !(item.IcpId < MinId))
            .WithMessage(x =>
            {
                // The column header and MinId fill the two placeholders of the localized template,
                // in that order.
                var assgnCol1 = localization.GetLocalizedStringFromResource("SettingsMenu", "sttgImportAssgnCol1");

                return string.Format(
                    localization.GetLocalizedStringFromResource("SettingsMenu", "ValErr_IcpMinValError"),
                    assgnCol1,
                    MinId);
            });
        }
    }
}
