namespace Telvatec.Syretia.Logic.Events
{
  /// <summary>
  /// Payload-free signal that the stamp templates of the project changed.
  /// </summary>
  public class StampTemplatesUpdateEvent
  {
    public StampTemplatesUpdateEvent()
    {
    }
  }
}
