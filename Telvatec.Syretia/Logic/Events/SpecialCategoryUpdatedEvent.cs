using Telvatec.Syretia.CrossCutting.DataModel;

namespace Telvatec.Syretia.Logic.Events
{
  /// <summary>
  /// Event message naming the special category that changed.
  /// </summary>
  public class SpecialCategoryUpdatedEvent
  {
    public SpecialCategoryUpdatedEvent(SpecialCategory specialCategory)
    {
      SpecialCategory = specialCategory;
    }

    public SpecialCategory SpecialCategory { get; }
  }
}
