/*
 * Exports every document version that belongs to an inspection plan version as a PDF file in a
 * target folder. Export loads the matching document versions through the database proxy, creates
 * the folder and passes each one to ExportPdf. ExportPdf builds the PDF parameters from the
 * target's color option, the license demo flag and a text-as-geometry setting. The CAD commands
 * render into a random temporary file, and only after that succeeds is any existing output
 * replaced by it. The stamp selection is cleared before rendering and restored afterwards, the
 * temporary file is removed in every case, and errors are logged, not thrown.
 */
using System;
using System.Linq;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataClasses;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.CrossCutting.Settings;
using Telvatec.Syretia.Logic.CadCommands.Contract;
using Telvatec.Syretia.Logic.Exporter.Contract;
using Telvatec.Syretia.Logic.LicenseChecker.Contract;
using Microsoft.EntityFrameworkCore;

namespace Telvatec.Syretia.Logic.Exporter
{
    public class PdfExporter : IExporter
    {
        private readonly ICadCommandsScoper _cadCommandsScoper;
        private readonly DatabaseContextProxy _databaseContextProxy;
        private readonly ILogging _logger;
        private readonly ILicenseChecker _licenseChecker;
        private readonly ISettingsManager _settingsManager;

        public PdfExporter(ILogging logger, ICadCommandsScoper cadCommandsScoper, DatabaseContextProxy databaseContextProxy, ILicenseChecker licenseChecker, ISettingsManager settingsManager)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _cadCommandsScoper = cadCommandsScoper ?? throw new ArgumentNullException(nameof(cadCommandsScoper));
            _databaseContextProxy = databaseContextProxy ?? throw new ArgumentNullException(nameof(databaseContextProxy));
            _licenseChecker = licenseChecker ?? throw new ArgumentNullException(nameof(licenseChecker));
            _settingsManager = settingsManager;
        }

        public void Export(InspectionPlanVersion inspectionPlanVersion, TargetParameter target, bool isCommandLineMode = false)
        {
            _logger.Trace("Export as pdf. InspectionPlanVersion: {0} to {1}", inspectionPlanVersion.Title, target.Path);
            try
            {
                // ToArray runs the query inside the callback, so the loop below works on loaded
                // entities and not on a query that is still open.
                var documentVersions = _databaseContextProxy.ExecuteDbFunc(context => context.DocumentVersions.Where(dv => dv.InspectionPlanVersionId == inspectionPlanVersion.Id).ToArray());

                // CreateDirectory also creates missing parent folders and does nothing if the
                // folder already exists.
                System.IO.Directory.CreateDirectory(target.Path);

                foreach (var documentVersion in documentVersions)
                {
                    // Exceptions thrown after ExportPdf's own try, such as an unknown color option
                    // or a failure to get CAD commands, reach the catch below and stop the
                    // remaining documents.
                    ExportPdf(target, documentVersion);
                }

            }
            catch (Exception exception)
            {
                _logger.Error(exception, "Cannot export pdf");
            }
        }


        public bool CanExport(string format)
        {
            // Matching is ordinal and ignores case, so "pdf" and "PDF" both match and null does
            // not.
            return String.Equals(format, "Pdf", StringComparison.OrdinalIgnoreCase);
        }

        private void ExportPdf(TargetParameter target, DocumentVersion documentVersion)
        {
            if (target == null) return;
            if (documentVersion == null) return;
            _logger.Debug("Export as pdf. Document: {0}", documentVersion.Title);

            // The output keeps the source file's base name, so "plan.dwg" becomes "plan.pdf" in
            // target.Path; two documents with the same base name write to the same file.
            var filename = System.IO.Path.Combine(target.Path, System.IO.Path.GetFileNameWithoutExtension(documentVersion.OriginalFileName) + ".pdf");
            // The random name's extension is stripped and ".pdf" added, so a failed render never
            // leaves a partial file at the final path.
            var tempFullFileName = System.IO.Path.Combine(SpecialFolders.TempPath, System.IO.Path.GetFileNameWithoutExtension(System.IO.Path.GetRandomFileName()) + ".pdf");
            // The color option is mapped by its name; a name that ColorFilterEnum lacks makes
            // Enum.Parse throw here, outside this method's try.
            var colorOption = (ColorFilterEnum)Enum.Parse(typeof(ColorFilterEnum), target.ColorOption.ToString());

            var exportParameterPdf = new ExportParameterPdf
            {
                FilePath = tempFullFileName,
                PageFormat = PageFormatEnum.WorkingArea,
                ZoomToExtentsMode = true,
                ColorPolicy = colorOption,
                DemoExport = _licenseChecker.IsDemo,
                TtfTextAsGeometry = _settingsManager.Settings.PdfExportTextAsGeometry.Value
            };
            var cadCommands = _cadCommandsScoper.Get(documentVersion);
            try
            {
                // deselect all currently selected objects
                cadCommands.SelectionSetClear("SelectedStamps");
                cadCommands.ExportPdf(exportParameterPdf);
                // The two-argument File.Move throws if the destination exists, so an older export
                // is deleted first.
                if (System.IO.File.Exists(filename))
                    System.IO.File.Delete(filename);

                System.IO.File.Move(tempFullFileName, filename);
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "Cannot export pdf document {0}", documentVersion.OriginalFileName);
            }
            finally
            {
                // Runs even after a failed export, so the user's stamp selection is restored
                // either way.
                cadCommands.SelectionSelectPrevious(SelectOptionFlags.AllowPickAllObjectsInSelectionSet, "SelectedStamps");
                // After a successful move the temporary file is already gone; it remains only if
                // rendering or the move failed.
                if (System.IO.File.Exists(tempFullFileName))
                    System.IO.File.Delete(tempFullFileName);
            }
        }

        public bool CanExportAllInspectionPlanVersionsAtOnce => true;
    }
}
