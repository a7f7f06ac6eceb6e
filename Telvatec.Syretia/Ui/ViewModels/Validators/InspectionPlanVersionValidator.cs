/*
 * Validates the edit view model for an inspection plan version. Title and version must be
 * non-empty, and unless the settings allow duplicates, no other stored version with the same title
 * and version may exist in the active project.
 */
using System;
using System.Linq;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.Settings;
using Telvatec.Syretia.Logic;
using Telvatec.Syretia.Ui.ViewModels.ProjectExplorerViewModels;
using FluentValidation;

namespace Telvatec.Syretia.Ui.ViewModels.Validators
{
    public class InspectionPlanVersionValidator : AbstractValidator<EditInspectionPlanVersionViewModel>
    {
        public InspectionPlanVersionValidator(ILocalization localization, ISettingsManager settings, IInspectionPlanVersionLogic ipvLogic, IProjectLogic projectLogic)
        {
            RuleFor(ipv => ipv.Title)
                .NotEmpty()
                .NotNull();

            RuleFor(ipv => ipv.Version)
                .NotEmpty()
                .NotNull()
                .Must((model, _) => {
                    if (settings.Settings.AllowDuplicateInspectionPlanVersions)
                    {
                        return true;
                    }

                    var existingVersions = ipvLogic.Get(projectLogic.GetActive(), model.Title, model.Version);
                    // Passes when the lookup returns null or no entries, or when every match
                    // carries the Id of the version being edited, so saving an unchanged version
                    // does not conflict with itself.
                    return existingVersions is null || existingVersions.All(v => v.Id.Equals(model.InspectionPlanVersion?.Id));
                })
                .WithMessage((_) => localization.GetLocalizedStringFromResource("UIResources", "NewInspectionPlanAlreadyExists"));
        }
    }
}
