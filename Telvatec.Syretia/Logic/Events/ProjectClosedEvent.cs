using Telvatec.Syretia.CrossCutting.DataModel;

namespace Telvatec.Syretia.Logic.Events
{
  /// <summary>
  /// Event message carrying the project that was closed.
  /// </summary>
  public class ProjectClosedEvent
  {
    public ProjectClosedEvent(Project closedProject)
    {
      ClosedProject = closedProject;
    }

    public Project ClosedProject { get; }
  }
}
