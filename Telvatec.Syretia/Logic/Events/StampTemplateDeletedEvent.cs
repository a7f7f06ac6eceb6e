using Telvatec.Syretia.CrossCutting.DataModel;

namespace Telvatec.Syretia.Logic.Events
{
  /// <summary>
  /// Event message naming the stamp template that was deleted.
  /// </summary>
  public class StampTemplateDeletedEvent
  {
    public StampTemplateDeletedEvent(StampTemplate stampTemplate)
    {
      StampTemplate = stampTemplate;
    }

    public StampTemplate StampTemplate { get; }
  }
}
