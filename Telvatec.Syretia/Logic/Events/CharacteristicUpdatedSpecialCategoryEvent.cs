using Telvatec.Syretia.CrossCutting.DataModel;

namespace Telvatec.Syretia.Logic.Events
{
  /// <summary>
  /// Event message for a characteristic whose special category changed.
  /// </summary>
  public class CharacteristicUpdatedSpecialCategoryEvent
  {
    public CharacteristicUpdatedSpecialCategoryEvent(Characteristic characteristic)
    {
      Characteristic = characteristic;
    }

    public Characteristic Characteristic { get; }
  }
}
