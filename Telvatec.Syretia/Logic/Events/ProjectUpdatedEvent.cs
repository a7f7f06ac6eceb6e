using Telvatec.Syretia.CrossCutting.DataModel;

namespace Telvatec.Syretia.Logic.Events
{
  /// <summary>
  /// Event message carrying the project whose data was saved to the database.
  /// </summary>
  public class ProjectUpdatedEvent
  {
    public ProjectUpdatedEvent(Project updatedProject)
    {
      UpdatedProject = updatedProject;
    }

    public Project UpdatedProject { get; }
  }
}
