using Telvatec.Syretia.Ui.SharedViewModels;

namespace Telvatec.Syretia.Viewer.ViewModels
{
  /// <summary>
  /// The characteristic shown by the characteristic view; null shows nothing.
  /// </summary>
  public class CharacteristicDetailsViewModel : ViewModelBase
  {
    private CharacteristicViewModel _characteristic;

    public CharacteristicViewModel Characteristic
    {
      get => _characteristic;
      set => SetProperty(ref _characteristic, value);
    }
  }
}
