/*
 * Requires a special category name that is non-null, non-empty and free of characters invalid in
 * file names.
 */
using Telvatec.Syretia.CrossCutting.Common;
using FluentValidation;

namespace Telvatec.Syretia.Ui.ViewModels.Validators
{
    public class SpecialCategoryValidator : AbstractValidator<SpecialCategoryViewModel>
    {
        public SpecialCategoryValidator()
        {
            RuleFor(vm => vm.Name).NotNull().NotEmpty().Must(name => !name.ContainsInvalidFilenameChars());
        }
    }
}
