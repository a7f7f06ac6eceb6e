using Telvatec.Syretia.CrossCutting.DataModel;

namespace Telvatec.Syretia.Logic.Events
{
  /// <summary>
  /// Event message carrying the project that was saved to its file.
  /// </summary>
  public class ProjectSavedEvent
  {
    public ProjectSavedEvent(Project savedProject)
    {
      SavedProject = savedProject;
    }

    public Project SavedProject { get; }
  }
}
