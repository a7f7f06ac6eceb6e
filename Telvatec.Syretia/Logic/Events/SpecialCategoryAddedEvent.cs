using Telvatec.Syretia.CrossCutting.DataModel;

namespace Telvatec.Syretia.Logic.Events
{
  /// <summary>
  /// Event message naming the special category that was added and its project.
  /// </summary>
  public class SpecialCategoryAddedEvent
  {
    public SpecialCategoryAddedEvent(SpecialCategory specialCategory, Project project)
    {
      SpecialCategory = specialCategory;
      Project = project;
    }

    public SpecialCategory SpecialCategory { get; }

    public Project Project { get; }
  }
}
