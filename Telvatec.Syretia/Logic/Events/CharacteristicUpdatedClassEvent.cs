using Telvatec.Syretia.CrossCutting.DataModel;

namespace Telvatec.Syretia.Logic.Events
{
  /// <summary>
  /// Event message for a characteristic that was given another class.
  /// </summary>
  public class CharacteristicUpdatedClassEvent
  {
    public CharacteristicUpdatedClassEvent(Characteristic characteristic, CharacteristicClass characteristicClass)
    {
      Characteristic = characteristic;
      CharacteristicClass = characteristicClass;
    }

    public Characteristic Characteristic { get; }

    public CharacteristicClass CharacteristicClass { get; }
  }
}
