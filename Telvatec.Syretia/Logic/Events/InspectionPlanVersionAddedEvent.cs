using Telvatec.Syretia.CrossCutting.DataModel;

namespace Telvatec.Syretia.Logic.Events
{
  /// <summary>
  /// Event message naming the inspection plan version that was added.
  /// </summary>
  public class InspectionPlanVersionAddedEvent
  {
    public InspectionPlanVersionAddedEvent(InspectionPlanVersion inspectionPlanVersion)
    {
      InspectionPlanVersion = inspectionPlanVersion;
    }

    public InspectionPlanVersion InspectionPlanVersion { get; }
  }
}
