using Telvatec.Syretia.CrossCutting.DataModel;

namespace Telvatec.Syretia.Logic.Events
{
  /// <summary>
  /// Event message naming the stamp template that was added.
  /// </summary>
  public class StampTemplateAddedEvent
  {
    public StampTemplateAddedEvent(StampTemplate stampTemplate)
    {
      StampTemplate = stampTemplate;
    }

    public StampTemplate StampTemplate { get; }
  }
}
