using Telvatec.Syretia.CrossCutting.DataModel;

namespace Telvatec.Syretia.Logic.Events
{
  /// <summary>
  /// Event message naming the stamp template that changed.
  /// </summary>
  public class StampTemplateUpdatedEvent
  {
    public StampTemplateUpdatedEvent(StampTemplate stampTemplate)
    {
      StampTemplate = stampTemplate;
    }

    public StampTemplate StampTemplate { get; }
  }
}
