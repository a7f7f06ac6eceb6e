/*
 * Carries one inspection plan version in a get-only property; the constructor stores any value,
 * null included.
 */
using Telvatec.Syretia.CrossCutting.DataModel;

namespace Telvatec.Syretia.Logic
{
  public class InspectionPlanVersionDeletedEvent
  {
    public InspectionPlanVersionDeletedEvent(InspectionPlanVersion inspectionPlanVersion)
    {
      InspectionPlanVersion = inspectionPlanVersion;
    }

    public InspectionPlanVersion InspectionPlanVersion { get; }
  }
}
