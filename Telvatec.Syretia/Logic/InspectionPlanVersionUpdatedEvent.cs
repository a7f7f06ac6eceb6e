/*
 * Wraps a single InspectionPlanVersion reference, assigned once by the constructor and never
 * validated or copied.
 */
using Telvatec.Syretia.CrossCutting.DataModel;

namespace Telvatec.Syretia.Logic
{
  public class InspectionPlanVersionUpdatedEvent
  {
    public InspectionPlanVersionUpdatedEvent(InspectionPlanVersion inspectionPlanVersion)
    {
      InspectionPlanVersion = inspectionPlanVersion;
    }

    public InspectionPlanVersion InspectionPlanVersion { get; }
  }
}
