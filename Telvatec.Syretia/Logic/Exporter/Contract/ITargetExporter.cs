using Telvatec.Syretia.CrossCutting.DataModel;

namespace Telvatec.Syretia.Logic.Exporter.Contract
{
    /// <summary>
    /// Runs the export targets of the start parameters or of the export-on-save settings.
    /// </summary>
    public interface ITargetExporter
    {
        /// <summary>
        /// Exports the project's inspection plan version to every target.
        /// </summary>
        /// <param name="project">The project to export.</param>
        /// <param name="inspectionPlanVersion">The version to export; null means the latest one.</param>
        /// <param name="isCommandLineMode">True when the export runs from the command line.</param>
        /// <param name="calledFromProjectClose">True when the export runs because the project is closed.</param>
        void Export(Project project, InspectionPlanVersion inspectionPlanVersion, bool isCommandLineMode = false,
            bool calledFromProjectClose = false);
    }
}
