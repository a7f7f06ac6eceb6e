namespace Telvatec.Syretia.Logic.Exporter.Contract
{
    /// <summary>
    /// Which inspection plan versions a target exports.
    /// </summary>
    public enum InspectionPlanVersionExportMode
    {
        /// <summary>
        /// The given version, or the latest one when none is given
        /// </summary>
        Implicit,

        /// <summary>
        /// The latest version in natural order
        /// </summary>
        Latest,

        /// <summary>
        /// Every version, each into its own folder
        /// </summary>
        All
    }
}
