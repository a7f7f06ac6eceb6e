/*
 * Holds the given Project reference in a get-only property, unchecked.
 */
using Telvatec.Syretia.CrossCutting.DataModel;

namespace Telvatec.Syretia.Logic
{
  public class ProjectOpenedEvent
  {
    public ProjectOpenedEvent(Project project)
    {
      Project = project;
    }

    public Project Project { get; }
  }
}
