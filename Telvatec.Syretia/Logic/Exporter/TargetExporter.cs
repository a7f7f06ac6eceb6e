/*
 * Runs a project's exports: it resolves which inspection plan version to use, builds the list of
 * export targets and hands each target to the first registered exporter that accepts its format.
 * Targets come from the start parameters when present, after a language fallback and graphic
 * option defaults are filled in. Otherwise they are built from the export-on-save settings. Before
 * exporting, RunExporter writes the last stamp path and extension into the settings manager. A
 * failing exporter is logged and does not stop later targets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.CrossCutting.Settings;
using Telvatec.Syretia.Logic.Exporter.Contract;

namespace Telvatec.Syretia.Logic.Exporter
{
    public class TargetExporter : ITargetExporter
    {
        private readonly IExporter[] _exporters;
        private readonly IInspectionPlanVersionLogic _inspectionPlanVersionLogic;
        private readonly ILogging _logger;
        private readonly ILocalization _localizer;
        private readonly ISettingsManager _settingsManager;

        public TargetExporter(ILogging logger, IExporter[] exporters,
            IInspectionPlanVersionLogic inspectionPlanVersionLogic, ISettingsManager settingsManager,
            ILocalization localization)
        {
            _logger = logger;
            _exporters = exporters;
            _inspectionPlanVersionLogic = inspectionPlanVersionLogic;
            _settingsManager = settingsManager ?? throw new ArgumentNullException("settingsManager");
            _localizer = localization;
        }

        /// <summary>
        /// isCommandLineMode and calledFromProjectClose are forwarded only when targets come from
        /// the start parameters. The export-on-save path uses their false defaults.
        /// </summary>
        public void Export(Project project, InspectionPlanVersion inspectionPlanVersion,
            bool isCommandLineMode = false, bool calledFromProjectClose = false)
        {
            _logger.Trace(nameof(Export));

            if (project is null)
            {
                _logger.Error("Project for export not found");
                return;
            }

            if (inspectionPlanVersion is null)
            {
                inspectionPlanVersion = GetLatestInspectionPlanVersion(project);
            }
            else
            {
                // A given version is looked up again by Id among the project's versions. If none
                // matches, it becomes null, and Implicit targets later fall back to the latest
                // version.
                var inspectionPlanVersions = _inspectionPlanVersionLogic.Get(project);

                inspectionPlanVersion = inspectionPlanVersions?.FirstOrDefault(p => p.Id == inspectionPlanVersion.Id);
            }

            var targetParameters = _settingsManager.StartParameter?.Targets;
            if (targetParameters != null)
            {
                // The language fallback runs first. Targets appended later from the on-save
                // settings set their own language code.
                EditTargetParameterForLanguageFallback(targetParameters);
                EditTargetParameterForGraphicExport(targetParameters);
                RunExporter(project, inspectionPlanVersion, targetParameters, isCommandLineMode,
                    calledFromProjectClose);
            }
            else
            {
                targetParameters = new List<TargetParameter>();
                SetExportOnSaveSettings(targetParameters);
                RunExporter(project, inspectionPlanVersion, targetParameters);
            }
        }

        private void SetExportOnSaveSettings(ICollection<TargetParameter> targetParameters)
        {
            _logger.Trace(nameof(SetExportOnSaveSettings));

            if (targetParameters is null)
            {
                return;
            }

            // The stamps target is added before the drawing target, so it is exported first. Both
            // take ImageOptions from the drawing settings and StampImageOptions from the stamp
            // settings, while Format and Mode come from their own settings.
            if ((bool)_settingsManager.Settings.ExportStampsOnSave)
            {
                targetParameters.Add(new TargetParameter
                {
                    Format = _settingsManager.Settings.GraphicsExportStamps.Value.Format,
                    ImageOptions = _settingsManager.Settings.GraphicsExportDrawing.Value.ImageOptions,
                    StampImageOptions = _settingsManager.Settings.GraphicsExportStamps.Value.ImageOptions,
                    Mode = _settingsManager.Settings.GraphicsExportStamps.Value.Mode,
                    LanguageCode = _localizer.CurrentCulture.TwoLetterISOLanguageName,
                    Path = _settingsManager.ProjectPath
                });
            }

            if ((bool)_settingsManager.Settings.ExportDrawingOnSave)
            {
                targetParameters.Add(new TargetParameter
                {
                    Format = _settingsManager.Settings.GraphicsExportDrawing.Value.Format,
                    ImageOptions = _settingsManager.Settings.GraphicsExportDrawing.Value.ImageOptions,
                    StampImageOptions = _settingsManager.Settings.GraphicsExportStamps.Value.ImageOptions,
                    Mode = _settingsManager.Settings.GraphicsExportDrawing.Value.Mode,
                    LanguageCode = _localizer.CurrentCulture.TwoLetterISOLanguageName,
                    Path = _settingsManager.ProjectPath
                });
            }
        }


        private void RunExporter(Project project, InspectionPlanVersion implicitInspectionPlanVersion,
            ICollection<TargetParameter> targetParameters, bool isCommandlineMode = false,
            bool calledFromProjectClose = false)
        {
            _logger.Trace(nameof(RunExporter));

            // This first pass only records settings. It considers graphic-format targets whose
            // Mode fails NotNullAny or equals STAMPS in any case. The last such target sets
            // LastStampExtension, and sets LastStampPath when it has a path.
            var graphicFormats = new[] { "PNG", "BMP", "JPG", "GIF", "TIF" };
            foreach (var targetParameter in targetParameters)
            {
                if (targetParameter?.Format != null &&
                    (!targetParameter.Mode.NotNullAny() || targetParameter.Mode.ToUpper() == "STAMPS") &&
                    graphicFormats.Contains(targetParameter.Format.ToUpper()))
                {
                    if (targetParameter.Path != null)
                    {
                        _settingsManager.LastStampPath.Value = targetParameter.Path;
                    }

                    _settingsManager.LastStampExtension.Value = targetParameter.Format;
                }
            }

            foreach (var target in targetParameters)
            {
                // Targets marked ExportOnSaveOnly are skipped when the export runs during project
                // close.
                if (target.ExportOnSaveOnly && calledFromProjectClose)
                {
                    continue;
                }

                // Exporter order decides ties: the first exporter whose CanExport accepts the
                // format handles the target.
                var exporter = _exporters.FirstOrDefault(e => e.CanExport(target.Format));
                if (exporter is null)
                {
                    _logger.Error("No exporter found for targetParameter with format " + target.Format);
                    continue;
                }

                try
                {
                    switch (target.InspectionPlanVersionExportMode)
                    {
                        case InspectionPlanVersionExportMode.Latest:
                            // Only Latest passes isCommandlineMode on; the other modes pass false.
                            exporter.Export(GetLatestInspectionPlanVersion(project), target, isCommandlineMode);
                            break;
                        case InspectionPlanVersionExportMode.Implicit:
                            // The fallback version is stored in implicitInspectionPlanVersion, so
                            // later Implicit targets reuse it. If the project has no version at
                            // all, the return ends the whole run and the remaining targets are not
                            // exported.
                            if (implicitInspectionPlanVersion is null)
                            {
                                _logger.Warn("Implicit inspection plan version for export not found");
                                implicitInspectionPlanVersion = GetLatestInspectionPlanVersion(project);
                                if (implicitInspectionPlanVersion is null)
                                {
                                    _logger.Error("Inspection plan version for export not found");
                                    return;
                                }
                            }

                            exporter.Export(implicitInspectionPlanVersion, target, false);
                            break;
                        case InspectionPlanVersionExportMode.All:
                            if (exporter.CanExportAllInspectionPlanVersionsAtOnce == true)
                            {
                                // Each version goes into a subfolder of the target path named by
                                // its Id, for example Out\42 for Id 42. The target object itself
                                // is changed, so its Path is set back afterwards.
                                var exportPath = target.Path;
                                foreach (var inspectionPlanVersion in project.InspectionPlanVersions)
                                {
                                    target.Path = System.IO.Path.Combine(exportPath, inspectionPlanVersion.Id.ToString());
                                    exporter.Export(inspectionPlanVersion, target, false);
                                }

                                target.Path = exportPath;
                            }
                            else
                            {
                                _logger.Warn($"Exporter {exporter.GetType()} cannot export all inspection plan versions at once. Target will be skipped.");
                            }

                            break;
                    }
                }
                catch (Exception ex)
                {
                    // Errors are logged with the exporter type, and the loop continues with the
                    // next target.
                    _logger.Error(ex, $"Export of {exporter.GetType()} failed.");
                }
            }
        }

        private void EditTargetParameterForGraphicExport(ICollection<TargetParameter> targetParameters)
        {
            _logger.Trace(nameof(EditTargetParameterForGraphicExport));

            if (targetParameters is null)
            {
                return;
            }

            // StringCollection.Contains compares case-sensitively, so formats are uppercased
            // before the lookup. The list matches the graphic formats in RunExporter.
            var graphicFormats = new System.Collections.Specialized.StringCollection { "PNG", "BMP", "JPG", "GIF", "TIF" };
            // When no start-parameter target has a graphic format, the export-on-save targets are
            // appended to the same collection and run alongside the given targets.
            if (!targetParameters.Any(t => graphicFormats.Contains(t.Format.ToUpper())))
            {
                SetExportOnSaveSettings(targetParameters);
                return;
            }

            foreach (var targetParameter in targetParameters)
            {
                // Settings defaults apply only to graphic targets without ImageOptions.
                // StampImageOptions is filled only in that case, and only when it is also null.
                if (graphicFormats.Contains(targetParameter.Format.ToUpper()) &&
                    targetParameter.ImageOptions is null)
                {
                    targetParameter.ImageOptions = _settingsManager.Settings.GraphicsExportDrawing.Value?.ImageOptions;

                    if (targetParameter.StampImageOptions is null)
                    {
                        targetParameter.StampImageOptions = _settingsManager.Settings.GraphicsExportStamps.Value?.ImageOptions;
                    }
                }
            }
        }

        private void EditTargetParameterForLanguageFallback(ICollection<TargetParameter> targetParameters)
        {
            _logger.Trace(nameof(EditTargetParameterForLanguageFallback));

            if (targetParameters is null)
            {
                return;
            }

            foreach (var targetParameter in targetParameters)
            {
                // A missing language code defaults to the two-letter code of the localizer's
                // current culture, such as en.
                if (targetParameter != null && targetParameter.LanguageCode is null)
                {
                    targetParameter.LanguageCode = _localizer.CurrentCulture.TwoLetterISOLanguageName;
                }
            }
        }

        private InspectionPlanVersion GetLatestInspectionPlanVersion(Project project)
        {
            _logger.Trace(nameof(GetLatestInspectionPlanVersion));

            // Versions are sorted by Version with NaturalOrderComparer and the last one is taken;
            // an empty list yields null.
            return project is null
                ? null
                : _inspectionPlanVersionLogic.Get(project).OrderBy(v => v.Version, NaturalOrderComparer.Instance).LastOrDefault();
        }
    }
}
