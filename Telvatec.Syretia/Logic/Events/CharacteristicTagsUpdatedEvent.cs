namespace Telvatec.Syretia.Logic.Events
{
  /// <summary>
  /// Payload-free signal that the characteristic tags changed.
  /// </summary>
  public class CharacteristicTagsUpdatedEvent
  {
    public CharacteristicTagsUpdatedEvent()
    {
    }
  }
}
