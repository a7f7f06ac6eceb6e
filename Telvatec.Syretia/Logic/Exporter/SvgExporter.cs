/*
 * Exports every document version that belongs to an inspection plan version as an SVG file in a
 * target folder. Export loads the matching document versions through the database proxy, creates
 * the folder, skips null entries and passes each one to ExportSvg. ExportSvg writes straight to
 * the final file name and sets the demo flag from the license checker. The stamp selection is
 * cleared before the export and selected again after it. A failure on one document is logged and
 * the loop goes on with the next one.
 */
using System;
using System.Linq;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.Logic.CadCommands.Contract;
using Telvatec.Syretia.Logic.Exporter.Contract;
using Telvatec.Syretia.Logic.LicenseChecker.Contract;
using Microsoft.EntityFrameworkCore;

namespace Telvatec.Syretia.Logic.Exporter
{
    public class SvgExporter : IExporter
    {
        private readonly ICadCommandsScoper _cadCommandsScoper;
        private readonly DatabaseContextProxy _databaseContextProxy;
        private readonly ILogging _logger;
        private readonly ILicenseChecker _licenseChecker;

        public SvgExporter(ILogging logger, ICadCommandsScoper cadCommandsScoper, DatabaseContextProxy databaseContextProxy, ILicenseChecker licenseChecker)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _cadCommandsScoper = cadCommandsScoper ?? throw new ArgumentNullException(nameof(cadCommandsScoper));
            _databaseContextProxy = databaseContextProxy ?? throw new ArgumentNullException(nameof(databaseContextProxy));
            _licenseChecker = licenseChecker ?? throw new ArgumentNullException(nameof(licenseChecker));
        }

        public void Export(InspectionPlanVersion inspectionPlanVersion, TargetParameter target, bool isCommandLineMode = false)
        {
            _logger.Trace("Export as Svg. InspectionPlanVersion: {0} to {1}", inspectionPlanVersion.Title, target.Path);
            try
            {
                // ToList runs the query inside the callback, so the documents are loaded before
                // any export starts.
                var documentVersions = _databaseContextProxy.ExecuteDbFunc(context => context.DocumentVersions.Where(dv => dv.InspectionPlanVersionId == inspectionPlanVersion.Id).ToList());

                System.IO.Directory.CreateDirectory(target.Path);

                // Null entries are filtered here, and ExportSvg checks for null as well.
                foreach (var documentVersion in documentVersions.Where(dv => dv != null))
                {
                    ExportSvg(target, documentVersion);
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "Cannot export Svg");
            }
        }

        public bool CanExport(string format)
        {
            // Matching is ordinal and ignores case, so "svg" and "SVG" both match and null does
            // not.
            return String.Equals(format, "Svg", StringComparison.OrdinalIgnoreCase);
        }

        private void ExportSvg(TargetParameter target, DocumentVersion documentVersion)
        {
            if (target == null) return;
            if (documentVersion == null) return;
            _logger.Debug("Export as Svg. Document: {0}", documentVersion.Title);

            // The base name of the original file is kept with a ".Svg" extension, so "drawing.dwg"
            // becomes "drawing.Svg" in target.Path.
            var filename = System.IO.Path.Combine(target.Path, System.IO.Path.GetFileNameWithoutExtension(documentVersion.OriginalFileName) + ".Svg");

            var exportParameterSvg = new ExportParameterSvg
            {
                FileName = filename,
                DemoExport = _licenseChecker.IsDemo
            };
            try
            {
                // Getting the commands inside the try means that a document whose commands cannot
                // be obtained is logged and skipped.
                var cadCommands = _cadCommandsScoper.Get(documentVersion);
                // deselect all currently selected objects
                cadCommands.SelectionSetClear("SelectedStamps");
                cadCommands.ExportSvg(exportParameterSvg);
                // This reselection runs only when ExportSvg returned without throwing.
                cadCommands.SelectionSelectPrevious(SelectOptionFlags.AllowPickAllObjectsInSelectionSet, "SelectedStamps");
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "Cannot export Svg document {0}", documentVersion.OriginalFileName);
            }
        }

        /// <summary>
        /// Always true for this exporter.
        /// </summary>
        public bool CanExportAllInspectionPlanVersionsAtOnce => true;
    }
}
