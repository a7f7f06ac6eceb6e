using Telvatec.Syretia.CrossCutting.DataModel;

namespace Telvatec.Syretia.Data.IcpDataConverter.Contract
{
    /// <summary>
    /// Imports legacy *.icp files.
    /// </summary>
    public interface IIcpDataConverter
    {
        /// <summary>
        /// Adds the drawing of an *.icp file with its characteristics and stamps to the inspection plan version.
        /// </summary>
        /// <param name="inspectionPlan">Inspection plan version to add to.</param>
        /// <param name="filePath">Path of the *.icp file.</param>
        /// <param name="importBehavior">How the layouts or pages of the drawing are imported; empty for the default.</param>
        /// <returns>The new document version, null if nothing was imported.</returns>
        DocumentVersion AddIcp(InspectionPlanVersion inspectionPlan, string filePath, string importBehavior);
    }
}
