using Telvatec.Syretia.CrossCutting.DataModel;

namespace Telvatec.Syretia.Logic.Exporter.Contract
{
    /// <summary>
    /// Writes an inspection plan version into one export format. The target exporter asks every
    /// bound exporter in turn and uses the first one that accepts the target's format.
    /// </summary>
    public interface IExporter
    {
        /// <summary>
        /// Exports the inspection plan version as the target describes it.
        /// </summary>
        /// <param name="inspectionPlanVersion">The inspection plan version to export.</param>
        /// <param name="target">Format, path and options of the export.</param>
        /// <param name="isCommandLineMode">True when the export runs from the command line, so no dialog is shown.</param>
        void Export(InspectionPlanVersion inspectionPlanVersion, TargetParameter target, bool isCommandLineMode = false);

        /// <summary>
        /// Tells if this exporter writes the given format.
        /// </summary>
        /// <param name="format">The format of a target, e.g. "CSV" or "png".</param>
        bool CanExport(string format);

        /// <summary>
        /// Tells if every inspection plan version of a project can be exported in one run, each
        /// into its own folder.
        /// </summary>
        bool CanExportAllInspectionPlanVersionsAtOnce { get; }
    }
}
