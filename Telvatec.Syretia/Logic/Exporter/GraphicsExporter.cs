/*
 * Renders the CAD drawings of an inspection plan version's document versions to raster image files
 * and keeps a process-wide record of the stamp image file names produced. Export turns a target
 * into one shared ExportParameterRasterImage and sets its flags and image options for each mode.
 * ExportAllDocumentVersions loops over the plan's document versions and calls ExportGraphics for
 * each, retrying once in software rendering on failure. ExportGraphics sets stamp and annotation
 * visibility, exports, and appends the returned stamp file names to StampExportFileNames. The
 * JSONV2 export reads that map, and a ProjectClosedEvent empties it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataClasses;
using Telvatec.Syretia.CrossCutting.DataClasses.Settings;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.CrossCutting.Settings;
using Telvatec.Syretia.Logic.CadCommands.Contract;
using Telvatec.Syretia.Logic.Events;
using Telvatec.Syretia.Logic.Exporter.Contract;
using Telvatec.Syretia.Logic.LicenseChecker.Contract;
using Telvatec.Syretia.Ui.Interactivity.Contract;
using Ninject;
using System.Diagnostics;
using System.Linq;
using Ninject;

namespace Telvatec.Syretia.Logic.Exporter
{
    public class GraphicsExporter : IExporter, IInitializable, ISubscriber<ProjectClosedEvent>
    {
        /// <summary>
        /// Maps a stamp id to every file name the raster export returned for it, shared by all
        /// instances. Lists only grow by appending, so exporting a document again adds its names
        /// again. Only OnEventHandler clears the map, when a project closes.
        /// </summary>
        public static Dictionary<Guid, List<string>> StampExportFileNames = new Dictionary<Guid, List<string>>();

        [Inject]
        public ILogging Logger { get; set; }
        [Inject]
        public ICadCommandsScoper CadCommandsScoper { get; set; }
        [Inject]
        public DatabaseContextProxy DatabaseContextProxy { get; set; }
        [Inject]
        public ICharacteristicLogic CharacteristicLogic { get; set; }
        [Inject]
        public ISettingsManager SettingsManager { get; set; }
        [Inject]
        public ILicenseChecker LicenseChecker { get; set; }
        [Inject]
        public IEventAggregator EventAggregator { get; set; }
        [Inject]
        public IDialogService DialogService { get; set; }
        public bool CanExportAllInspectionPlanVersionsAtOnce => true;

        /// <summary>
        /// Ninject calls this after property injection, so EventAggregator is already set. Without
        /// the subscription OnEventHandler never runs, and StampExportFileNames keeps the names
        /// from a closed project.
        /// </summary>
        public void Initialize() => EventAggregator.SubscribeEvent(this);

        public void Export(InspectionPlanVersion inspectionPlanVersion, TargetParameter target, bool isCommandLineMode = false)
        {
            Logger.Trace("Export");
            // A target that lacks either a format or a path exports nothing and raises no error.
            if (target.Format != null && target.Path != null)
            {
                // These defaults apply when the chosen image options are null: 1024 by 768 at 24
                // bits, with Lanczos smoothing at rescale factor 2. Every pass below reuses and
                // changes this one object.
                var exportParameter = new ExportParameterRasterImage()
                {
                    FilePath = target.Path,
                    StampFileNameTemplate = GetStampFileNameTemplate(inspectionPlanVersion),
                    Width = 1024,
                    Height = 768,
                    StampWidth = 1024,
                    StampHeight = 768,
                    BitPerPixel = 24,
                    RescaleAlgorithm = RasterImageRescaleEnum.LanczosSmoothing,
                    RescaleFactor = 2.0,
                    DemoExport = LicenseChecker.IsDemo
                };
                exportParameter.FileType = GetFormat(target.Format);
                // An unsupported format string ends the export silently. For example, "jpeg" maps
                // to INVALID because GetFormat accepts only "jpg".
                if (exportParameter.FileType == RasterImageFileTypeEnum.INVALID)
                    return;
                // Mode is compared case-insensitively. A null or unrecognised mode falls to
                // default, which runs two passes.
                switch (target.Mode?.ToLowerInvariant())
                {
                    case "stamps":
                        exportParameter.ExportFlags = RasterImageExportFlags.ExportStampsWithoutDrawing;
                        // Stamp-only images use StampImageOptions when it is set, otherwise the
                        // general ImageOptions.
                        GetImageOptions(exportParameter, target.StampImageOptions ?? target.ImageOptions);
                        ExportAllDocumentVersions(inspectionPlanVersion, exportParameter, target.Filter, target.ExportAnnotations);
                        break;
                    case "tables":
                        exportParameter.ExportFlags = RasterImageExportFlags.ExportCharacteristicsTable;
                        GetImageOptions(exportParameter, target.ImageOptions);
                        ExportAllDocumentVersions(inspectionPlanVersion, exportParameter, target.Filter, target.ExportAnnotations);
                        break;
                    case "drawing":
                        exportParameter.ExportFlags = RasterImageExportFlags.ExportDrawingWithStamps;
                        GetImageOptions(exportParameter, target.ImageOptions);
                        ExportAllDocumentVersions(inspectionPlanVersion, exportParameter, target.Filter, target.ExportAnnotations);
                        break;
                    case "drawingwithoutstamps":
                        exportParameter.ExportFlags = RasterImageExportFlags.ExportDrawingWithoutStamps;
                        GetImageOptions(exportParameter, target.ImageOptions);
                        ExportAllDocumentVersions(inspectionPlanVersion, exportParameter, target.Filter, target.ExportAnnotations);
                        break;
                    // Default exports the drawing with stamps, then the stamps alone. If
                    // StampImageOptions is null, GetImageOptions leaves the second pass with the
                    // sizes and mode set for the first.
                    default:
                        exportParameter.ExportFlags = RasterImageExportFlags.ExportDrawingWithStamps;
                        GetImageOptions(exportParameter, target.ImageOptions);
                        ExportAllDocumentVersions(inspectionPlanVersion, exportParameter, target.Filter, target.ExportAnnotations);
                        exportParameter.ExportFlags = RasterImageExportFlags.ExportStampsWithoutDrawing;
                        GetImageOptions(exportParameter, target.StampImageOptions);
                        ExportAllDocumentVersions(inspectionPlanVersion, exportParameter, target.Filter, target.ExportAnnotations);
                        break;
                }
            }
        }

        /// <summary>
        /// Fills the filename pattern setting with plan values. For example, pattern "{IPT}_{IPV}"
        /// with title "Housing" and version "B" gives "Housing_B".
        /// </summary>
        private string GetStampFileNameTemplate(InspectionPlanVersion ipv)
        {
            return SettingsManager.Settings.StampExportFilenamePattern.Value.Replace("{IPT}", ipv.Title).Replace("{IPV}", ipv.Version);
        }

        public bool CanExport(string format)
        {
            return GetFormat(format) != RasterImageFileTypeEnum.INVALID;
        }

        private void ExportAllDocumentVersions(InspectionPlanVersion inspectionPlanVersion, ExportParameterRasterImage exportParameter, ExportFilterNode filter, bool? exportAnnotations)
        {
            try
            {
                // Loads every document version whose InspectionPlanVersionId matches the plan, so
                // each drawing gets its own image set.
                List<DocumentVersion> allDocumentVersions = DatabaseContextProxy.ExecuteDbFunc(context => context.DocumentVersions.Where(dv => dv.InspectionPlanVersionId == inspectionPlanVersion.Id).ToList());
                foreach (DocumentVersion item in allDocumentVersions)
                {
                    // FileName is set for each document from the name part of its original file,
                    // so "C:\drawings\part.dwg" gives "part.dwg".
                    exportParameter.FileName = Path.GetFileName(item.OriginalFileName);
                    try
                    {
                        ExportGraphics(exportParameter, item, filter, exportAnnotations);
                    }
                    catch (Exception ex) when (exportParameter.Mode != RasterExportMode.SoftwareRendering)
                    {
                        // The first failure of a document in a mode other than software rendering
                        // is logged and retried once with software rendering. Mode stays switched
                        // for the remaining documents, and if the retry also fails the error goes
                        // to the outer catch.
                        Logger.Error(ex, "Export failed. Retry with software renderer");
                        exportParameter.Mode = RasterExportMode.SoftwareRendering;
                        ExportGraphics(exportParameter, item, filter, exportAnnotations);
                    }
                }
            }
            catch (Exception ex)
            {
                // An unrecovered error shows a dialog and ends the loop, so later document
                // versions are not exported.
                DialogService.ShowExceptionDialog(ex);
            }
            finally
            {
                // Runs on success and on failure, so the characteristic list is always rebuilt in
                // full afterwards.
                EventAggregator.PublishEvent(new CharacteristicListForceFullRebuildEvent());
            }
        }

        private void ExportGraphics(ExportParameterRasterImage exportParameter, DocumentVersion documentVersion, ExportFilterNode filter, bool? exportAnnotations)
        {
            Logger.Debug("Export graphics as {0} to path: \"{1}\"   Document: {2}", exportParameter.FileType, exportParameter.FilePath, documentVersion?.Title);
            // Adding a space and trimming it forces a trailing separator without doubling one.
            // "C:\out" becomes "C:\out\", and "C:\out\" stays unchanged, so repeated calls on the
            // shared parameter give the same path.
            exportParameter.FilePath = Path.Combine(exportParameter.FilePath, " ").TrimEnd(' ');
            if (string.IsNullOrWhiteSpace(exportParameter.FileName))
                exportParameter.FileName = Path.GetFileName(documentVersion?.OriginalFileName);

            Directory.CreateDirectory(exportParameter.FilePath);
            var cadCommands = CadCommandsScoper.Get(documentVersion);
            var characteristics = CharacteristicLogic.Get(documentVersion);

            // With a filter, matching stamps are shown and the rest are hidden. Without one, all
            // stamps of the document's characteristics are shown.
            if (filter != null)
            {
                var filteredStampHandles = filter.GetFilteredStampHandles(characteristics);
                var unfilteredStampHandles = filter.GetUnfilteredStampHandles(characteristics);
                cadCommands.SetStampsVisibility(filteredStampHandles, true, false);
                cadCommands.SetStampsVisibility(unfilteredStampHandles, false, false);
            }
            else
            {
                var stampHandles = FilterNode.GetAllStampHandles(characteristics);
                cadCommands.SetStampsVisibility(stampHandles, true, false);
            }
            // An explicit exportAnnotations value wins. Otherwise annotations show only when the
            // setting is on and the license has the pro option. The previous state is kept so it
            // can be restored after the export.
            var oldShowAnnotations = cadCommands.ShowAnnotations(exportAnnotations ?? (SettingsManager.Settings.ExportAnnotations && LicenseChecker.HasProOption));
            // The named selection is cleared before rendering and requested back afterwards
            // through SelectionSelectPrevious.
            cadCommands.SelectionSetClear("SelectedStamps");
            var stampFileNames = cadCommands.ExportRasterImage(exportParameter);
            cadCommands.SelectionSelectPrevious(SelectOptionFlags.ByNameAndType, "SelectedStamps");
            cadCommands.ShowAnnotations(oldShowAnnotations);

            foreach (var stampFileName in stampFileNames)
            {
                if (StampExportFileNames.ContainsKey(stampFileName.Id))
                    StampExportFileNames[stampFileName.Id].Add(stampFileName.FileName);
                else
                    StampExportFileNames[stampFileName.Id] = new List<string> { stampFileName.FileName };
            }
        }

        private void GetImageOptions(ExportParameterRasterImage exportParameter, ImageOptions options)
        {
            if (options != null)
            {
                exportParameter.StampHeight = exportParameter.Height = options.Height;
                exportParameter.StampWidth = exportParameter.Width = options.Width;
                exportParameter.BitPerPixel = options.Bit;
                exportParameter.RescaleAlgorithm = options.SupersamplingAlgorithm;
                exportParameter.RescaleFactor = options.SupersamplingFactor;
                // An Interactive request becomes SoftwareRendering when the render type setting
                // forces software rendering. Other modes pass through unchanged.
                exportParameter.Mode = (options.Mode == RasterExportMode.Interactive && SettingsManager.Settings.RenderType.Value == RenderTypeEnum.ForceSoftwareRendering) ? RasterExportMode.SoftwareRendering : options.Mode;
            }
            // Runs even when options is null. Only depths of 1, 8 and 24 bits are kept; any other
            // depth, such as 32, is replaced by 24 and an error is logged.
            switch (exportParameter.BitPerPixel)
            {
                case 1:
                case 8:
                case 24:
                    break;
                default:
                    exportParameter.BitPerPixel = 24;
                    Logger.Error("Invalid color depth for export, using 24 as default");
                    break;
            }
        }
        private RasterImageFileTypeEnum GetFormat(string format)
        {
            // Matching is case-insensitive, so "PNG" and "png" both give PNG. TIFF is reached only
            // through "tif".
            return format.ToLowerInvariant() switch
            {
                "png" => RasterImageFileTypeEnum.PNG,
                "bmp" => RasterImageFileTypeEnum.BMP,
                "jpg" => RasterImageFileTypeEnum.JPG,
                "gif" => RasterImageFileTypeEnum.GIF,
                "tif" => RasterImageFileTypeEnum.TIFF,
                _ => RasterImageFileTypeEnum.INVALID,
            };
        }

        public void OnEventHandler(ProjectClosedEvent e)
        {
            // Empties the shared stamp image map so it starts empty for the next project.
            StampExportFileNames.Clear();
        }
    }
}
