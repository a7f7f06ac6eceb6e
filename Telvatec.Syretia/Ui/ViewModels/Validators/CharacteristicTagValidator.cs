/*
 * Requires each characteristic tag to have a name.
 */
using Telvatec.Syretia.CrossCutting.Common;
using FluentValidation;

namespace Telvatec.Syretia.Ui.ViewModels.Validators
{
  public class CharacteristicTagValidator : AbstractValidator<CharacteristicTagViewModel>
  {
    public CharacteristicTagValidator(ILocalization localization)
    {
      // A tag pending deletion may keep a null or empty name.
      this.RuleFor(vm => vm.Name).NotNull().NotEmpty().Unless(vm => vm.IsDeletionPending);
    }
  }
}
