/*
 * Declares FluentValidation rules for a stamp template view model; every rule is skipped while
 * IsDeletionPending is true.
 */
using Telvatec.Syretia.CrossCutting.Common;
using FluentValidation;

namespace Telvatec.Syretia.Ui.ViewModels.Validators
{
    public class StampTemplateValidator : AbstractValidator<StampTemplateViewModel>
    {
        public StampTemplateValidator(ILocalization localization)
        {
            this.Unless(vm => vm.IsDeletionPending, () =>
            {
                // For strings, NotEmpty also rejects whitespace-only names.
                this.RuleFor(vm => vm.Name)
                    .NotNull()
                    .NotEmpty();

                // Radius must be strictly positive, so 0 fails, while the three sizes below accept
                // 0.
                this.RuleFor(vm => vm.Radius)
                    .GreaterThan(0);

                this.RuleFor(vm => vm.MinDistanceForConnectionLine)
                    .GreaterThanOrEqualTo(0);

                this.RuleFor(vm => vm.DistanceToText)
                    .GreaterThanOrEqualTo(0);

                this.RuleFor(vm => vm.ConnectionLineThickness)
                    .GreaterThanOrEqualTo(0);
            });
        }
    }
}
