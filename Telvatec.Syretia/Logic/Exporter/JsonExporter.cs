/*
 * Builds JSON exports of inspection plan data in two shapes and writes them to disk. Export picks
 * the root by format: CreateRootObject builds JSONV1 for one plan version, and CreateRootObjectV2
 * builds JSONV2 for a whole project. The result is serialized with Newtonsoft.Json and saved. Both
 * builders load entities through DatabaseContextProxy, collect CAD data per document from
 * ICadCommandsScoper, and map through lazily built AutoMapper instances with context values passed
 * in opts.Items. JSONV2 mapping also receives GraphicsExporter's static stamp file name map.
 * Builder failures show an exception dialog and return null, so Export then writes no file.
 */
using AutoMapper;
using CsvHelper;
using CsvHelper.Configuration;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataClasses;
using Telvatec.Syretia.CrossCutting.DataClasses.Json;
using Telvatec.Syretia.CrossCutting.DataClasses.ExportModel;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.CrossCutting.Settings;
using Telvatec.Syretia.Logic.CadCommands.Contract;
using Telvatec.Syretia.Logic.DataAnalyzer;
using Telvatec.Syretia.Logic.DataClasses;
using Telvatec.Syretia.Logic.Exporter.Contract;
using Telvatec.Syretia.Logic.Exporter.Extensions;
using Telvatec.Syretia.Logic.LicenseChecker.Contract;
using Telvatec.Syretia.Logic.ToleranceTableService.Contract;
using Telvatec.Syretia.Ui.Interactivity.Contract;
using Telvatec.Syretia.Ui.ViewModels;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using Telvatec.Syretia.Data.DatabaseContext;
using Telvatec.Syretia.Logic.StartParameterProcessor.Contract;

namespace Telvatec.Syretia.Logic.Exporter
{
    public class JsonExporter : IExporter
    {
        private readonly ICadCommandsScoper _cadCommandsScoper;
        private readonly ILicenseChecker _licenseChecker;
        private readonly IDialogService _dialogService;
        private readonly ILogging _logger;
        private readonly ILocalization _localization;
        private IMapper _mapper;
        private IMapper _mapperV2;
        private readonly IToleranceTableService _tableService;
        private readonly ISettingsManager _settingsManager;
        private readonly DatabaseContextProxy _databaseContextProxy;
        private readonly ICharacteristicCreatorFillProperties _creatorFillProperties;
        private readonly ICharacteristicLogic _characteristicLogic;
        private readonly IInspectionPlanVersionLogic _inspectionPlanVersionLogic;
        private readonly IMasterData _masterData;
        private readonly ICharacteristicCreatorSettings _creatorSettings;

        /// <summary>
        /// Most dependencies throw ArgumentNullException when null. characteristicLogic,
        /// inspectionPlanVersionLogic, masterData and creatorSettings are stored as given, without
        /// that check.
        /// </summary>
        public JsonExporter(ILogging logger,
                            ICadCommandsScoper cadCommandsScoper,
                            IToleranceTableService tableService,
                            ICharacteristicCreatorFillProperties creatorFillProperties,
                            ILicenseChecker licenseChecker,
                            IMasterData masterData,
                            IDialogService dialogService,
                            ILocalization localization,
                            ICharacteristicLogic characteristicLogic,
                            IInspectionPlanVersionLogic inspectionPlanVersionLogic,
                            ISettingsManager settingsManager,
                            DatabaseContextProxy databaseContextProxy,
                            ICharacteristicCreatorSettings creatorSettings)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _cadCommandsScoper = cadCommandsScoper ?? throw new ArgumentNullException(nameof(cadCommandsScoper));
            _tableService = tableService ?? throw new ArgumentNullException(nameof(tableService));
            _licenseChecker = licenseChecker ?? throw new ArgumentNullException(nameof(licenseChecker));
            _dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
            _localization = localization ?? throw new ArgumentNullException(nameof(localization));
            _characteristicLogic = characteristicLogic;
            _inspectionPlanVersionLogic = inspectionPlanVersionLogic;
            _settingsManager = settingsManager ?? throw new ArgumentNullException(nameof(settingsManager));
            _databaseContextProxy = databaseContextProxy ?? throw new ArgumentNullException(nameof(databaseContextProxy));
            _creatorFillProperties = creatorFillProperties ?? throw new ArgumentNullException(nameof(creatorFillProperties));
            _masterData = masterData;
            _creatorSettings = creatorSettings;
        }

        /// <summary>
        /// Both roots carry these values as ExportFormatVersion. Version also combines them into
        /// CurrentJsonV2Version, which decides whether CharacteristicProcessing splits
        /// characteristics that have a count above one.
        /// </summary>
        public int VersionMajor { get; set; } = 2;
        public int VersionMinor { get; set; } = 1;

        public IEnumerable<JsonExportCharacteristic> GetJsonExportCharacteristics(ICollection<Characteristic> characteristics,
                                                                                  string languageCode,
                                                                                  InspectionPlanVersion planVersion,
                                                                                  ICollection<ReferencedCadStamp> referencedCadStamps)
        {
            // Both lookups are null when planVersion is null.
            var coordinates = GetCharacteristicCoordinates(planVersion);
            var cadStamps = GetCadStamps(planVersion, referencedCadStamps);
            // The language, table service, coordinate and stamp lookups and the extended classes
            // reach the JsonExportProfile mappings through opts.Items under these keys.
            return Mapper.Map<Characteristic[], ICollection<JsonExportCharacteristic>>(characteristics.ToArray(), opts =>
            {
                opts.Items["languageCode"] = languageCode;
                opts.Items["tableService"] = _tableService;
                opts.Items["stampCoordinates"] = coordinates;
                opts.Items["cadStamps"] = cadStamps;
                opts.Items["characteristicClassesExt"] = _masterData.LoadCharacteristicClassesExt();
            });
        }

        /// <summary>
        /// Each mapper is built on first use and then reused for the lifetime of this instance,
        /// rather than rebuilt for every export.
        /// </summary>
        private IMapper Mapper => _mapper ?? (_mapper = CreateMapper());
        private IMapper MapperV2 => _mapperV2 ?? (_mapperV2 = CreateMapperV2());

        private int CurrentJsonV2Version => Version(VersionMajor, VersionMinor);
        /// <summary>
        /// Packs a version into one integer as major times ten plus minor, so 2.1 gives 21 and 2.0
        /// gives 20. The order only holds while minor stays below 10: 1.12 would give 22 and rank
        /// above 2.1.
        /// </summary>
        private int Version(int major, int minor) => major * 10 + minor;

        private IMapper CreateMapper()
        {
            return new MapperConfiguration(cfg =>
            {
                cfg.AddProfile(new JsonExportProfile(_creatorFillProperties, _settingsManager, _creatorSettings));
            }).CreateMapper();
        }

        private IMapper CreateMapperV2()
        {
            return new MapperConfiguration(cfg =>
            {
                cfg.AddProfile(new JsonExportProfileV2(_creatorFillProperties, _settingsManager, _characteristicLogic, _creatorSettings));
                // With AllowNullCollections, a null source collection maps to null instead of to
                // an empty collection.
                cfg.AllowNullCollections = true;
            }).CreateMapper();
        }

        /// <inheritdoc cref="IExporter.CanExport"/>
        public bool CanExport(string format)
        {
            // The comparison is case-insensitive, so "jsonv2" is accepted. Export uses the same
            // comparison when it picks the builder.
            return string.Equals(format, "JSONV1", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(format, "JSONV2", StringComparison.OrdinalIgnoreCase);
        }

        /// <inheritdoc cref="IExporter.CanExportAllInspectionPlanVersionsAtOnce"/>
        public bool CanExportAllInspectionPlanVersionsAtOnce => false;

        /// <inheritdoc cref="IExporter.Export"/>
        public void Export(InspectionPlanVersion inspectionPlanVersion, TargetParameter target, bool isCommandLineMode = false)
        {
            _logger.Trace(nameof(Export));

            try
            {
                object rootObject = null;

                // Any format other than JSONV1 or JSONV2 leaves rootObject null, and nothing is
                // written.
                if (string.Equals(target.Format, "JSONV1", StringComparison.OrdinalIgnoreCase))
                {
                    // Only JSONV1 uses the given plan version and the target filter.
                    rootObject = CreateRootObject(inspectionPlanVersion, target.LanguageCode, target.Filter);
                }
                else if (string.Equals(target.Format, "JSONV2", StringComparison.OrdinalIgnoreCase))
                {
                    // JSONV2 is built from the language code alone; the plan version and filter
                    // passed to Export are not used.
                    rootObject = CreateRootObjectV2(target.LanguageCode);
                }

                if (rootObject == null) return;
                // With encoding "ASCII", non-ASCII characters are escaped; any other value
                // serializes them unescaped.
                string content = SerializeJsonFromRoot(rootObject, target.Encoding);
                SaveJsonToFile(content, target.Path);
            }
            catch (Exception ex)
            {
                // Serialization and file errors are shown to the user rather than thrown to the
                // caller.
                _dialogService.ShowExceptionDialog(ex);
            }
        }


        /// <summary>
        /// Creates the root object for JSONV2.
        /// </summary>
        public JsonV2Root CreateRootObjectV2(string languageCode)
        {
            _logger.Trace(nameof(CreateRootObjectV2));

            try
            {
                // The query has no predicate, so it takes the first project row returned. It also
                // loads stamp templates, categories, classes and tags, and for each plan version
                // its attributes and document versions. Each document version's referenced
                // characteristics come with their stamps, class and tags.
                Project project = _databaseContextProxy.ExecuteDbFunc(context => context.Projects
                    .AsNoTracking()
                    .Include(x => x.StampTemplates).ThenInclude(x => x.LocalizedProperties)
                    .Include(x => x.SpecialCategories).ThenInclude(x => x.LocalizedProperties)
                    .Include(x => x.CharacteristicClasses).ThenInclude(x => x.LocalizedProperties)
                    .Include(x => x.CharacteristicTags).ThenInclude(x => x.LocalizedProperties)
                    .Include(x => x.InspectionPlanVersions).ThenInclude(x => x.DocumentVersions).ThenInclude(x => x.ReferencedCadCharacteristics).ThenInclude(x => x.Characteristic).ThenInclude(x => x.LocalizedProperties)
                    .Include(x => x.InspectionPlanVersions).ThenInclude(x => x.DocumentVersions).ThenInclude(x => x.ReferencedCadCharacteristics).ThenInclude(x => x.Characteristic).ThenInclude(x => x.Stamps).ThenInclude(x => x.ReferencedCadStamps)
                    .Include(x => x.InspectionPlanVersions).ThenInclude(x => x.DocumentVersions).ThenInclude(x => x.ReferencedCadCharacteristics).ThenInclude(x => x.Characteristic).ThenInclude(x => x.Class).ThenInclude(x => x.LocalizedProperties)
                    .Include(x => x.InspectionPlanVersions).ThenInclude(x => x.DocumentVersions).ThenInclude(x => x.ReferencedCadCharacteristics).ThenInclude(x => x.Characteristic).ThenInclude(x => x.TaggedCharacteristics)
                    .Include(x => x.InspectionPlanVersions).ThenInclude(x => x.Attributes)
                    .FirstOrDefault());

                foreach (var version in project.InspectionPlanVersions)
                {
                    // The attributes loaded by Include are replaced with those GetAttributes
                    // returns for each version.
                    version.Attributes = _inspectionPlanVersionLogic.GetAttributes(version).ToList();
                }

                var cadStamps = new Dictionary<Guid, IEnumerable<CadStamp>>();
                var quadrantInformation = new Dictionary<Guid, ICollection<CharacteristicQuadrant>>();
                var fileExtents = new Dictionary<Guid, ParamsModelExtent>();

                // Each document version's CAD commands are asked once for stamps, model extents
                // and characteristic quadrants. The results are keyed by document version id for
                // the mapping below.
                foreach (var ipv in project.InspectionPlanVersions)
                {
                    foreach (var dv in ipv.DocumentVersions)
                    {
                        var cadCommands = _cadCommandsScoper.Get(dv);
                        cadStamps[dv.Id] = cadCommands.GetCadStamps();
                        fileExtents[dv.Id] = cadCommands.ViewerModelExtents();
                        quadrantInformation[dv.Id] = cadCommands.ExportCharacteristicQuadrant();
                    }
                }

                var projectJsonModel = MapperV2.Map<ProjectModel>(project, opts =>
                {
                    opts.Items["languageCode"] = languageCode;
                    opts.Items["tableService"] = _tableService;
                    opts.Items["cadStamps"] = cadStamps;
                    opts.Items["characteristicQuadrants"] = quadrantInformation;
                    opts.Items["fileExtents"] = fileExtents;
                    // The profile receives CharacteristicProcessing as a delegate, so it can apply
                    // the deleted filter, the demo limit, splitting and ordering to
                    // characteristics.
                    opts.Items["characteristicProcessing"] = new Func<IEnumerable<Characteristic>, IEnumerable<Characteristic>>(CharacteristicProcessing);
                    opts.Items["Version"] = CurrentJsonV2Version;
                    // Passes the live static map, so the mapping sees whatever graphics exports
                    // recorded since the last project close.
                    opts.Items["StampGraphicFiles"] = GraphicsExporter.StampExportFileNames;
                    opts.Items["characteristicClassesExt"] = _masterData.LoadCharacteristicClassesExt();
                });

                return new JsonV2Root
                {
                    ExportFormatVersion = new FormatVersion { Major = VersionMajor, Minor = VersionMinor },
                    InfraConvertVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion,
                    Project = projectJsonModel,
                };
            }
            catch (Exception ex)
            {
                _dialogService.ShowExceptionDialog(ex);
                // Failures are shown to the user here and null is returned. Export then writes
                // no file.
                return null;
            }
        }

        private IEnumerable<Characteristic> CharacteristicProcessing(IEnumerable<Characteristic> input)
        {
            // Deleted characteristics are dropped first, so the demo limit counts only the
            // remaining ones.
            input = input.Where(c => !c.Deleted);

            if (_licenseChecker.IsDemo)
            {
                // In demo mode only the first five in input order are kept. Sorting happens later,
                // so these are not necessarily the five lowest sort numbers.
                input = input.Take(5);
            }

            // Turned into a List because AddSplittedCharacteristics removes and adds items in
            // place.
            var list = input.ToList();

            // With the default version 2.1 the check is 21 < 21, so splitting is skipped. Setting
            // VersionMinor to 0 gives 20, which enables splitting when the split setting is on.
            if (_settingsManager.Settings.MultiCharacteristicSplitt && CurrentJsonV2Version < Version(2, 1))
            {
                AddSplittedCharacteristics(list);
            }

            // Sorted by SortNumberForJsonExport, with ties broken by StampNumberFullForSorting.
            // Split copies that were appended at the end are placed by these same keys.
            return list
                .OrderBy(x => x.SortNumberForJsonExport)
                .ThenBy(x => x.StampNumberFullForSorting);
        }

        private JsonExportRoot CreateRootObject(InspectionPlanVersion planVersion, string languageCode, ExportFilterNode filter)
        {
            _logger.Trace(nameof(CreateRootObject));

            try
            {
                // Loads the plan version's own project by ProjectId, without tracking, together
                // with its plan versions, their document versions and their attributes.
                var project = _databaseContextProxy.ExecuteDbFunc(context => context.Projects
                    .AsNoTracking()
                    .Include(x => x.InspectionPlanVersions).ThenInclude(x => x.DocumentVersions)
                    .Include(x => x.InspectionPlanVersions).ThenInclude(x => x.Attributes)
                    .FirstOrDefault(x => x.Id == planVersion.ProjectId));

                if (project == null)
                {
                    // A missing project gives null, and Export then writes no file.
                    return null;
                }

                foreach (var version in project.InspectionPlanVersions)
                {
                    version.Attributes = _inspectionPlanVersionLogic.GetAttributes(version).ToList();
                }

                // The remaining reads run inside one ExecuteDbFunc call and share its context.
                return _databaseContextProxy.ExecuteDbFunc(context =>
                {
                    // Classes, special categories and tags include every row of their tables, not
                    // only those this plan uses, each mapped with the requested language.
                    var jsonCharacteristicClassExtensions = Mapper.Map<CharacteristicClass[], ICollection<JsonExportClass>>(context.CharacteristicClasses.Include(x => x.LocalizedProperties).ToArray(), opts => { opts.Items["languageCode"] = languageCode; });
                    var jsonSpecialCategories = Mapper.Map<SpecialCategory[], ICollection<JsonExportCategory>>(context.SpecialCategories.Include(x => x.LocalizedProperties).ToArray(), opts => { opts.Items["languageCode"] = languageCode; });
                    var jsonCharacteristicTags = Mapper.Map<CharacteristicTag[], ICollection<JsonExportCharacteristicTag>>(context.CharacteristicTags.Include(x => x.LocalizedProperties).ToArray(), opts => { opts.Items["languageCode"] = languageCode; });

                    // Loads references and keeps only those of this plan version's document
                    // versions.
                    var references = context.ReferencedCadCharacteristics
                        .Include(x => x.Characteristic).ThenInclude(x => x.Stamps).ThenInclude(x => x.ReferencedCadStamps)
                        .ToList()
                        .Where(x => planVersion.DocumentVersions.Any(d => d.Id == x.VersionId))
                        .ToList();

                    // Collects the CAD stamp references of every stamp of the loaded
                    // characteristics, without duplicates. GetCadStamps later keeps, for each
                    // document version, those whose VersionId matches it.
                    var referencedCadStamps = references
                        .SelectMany(x => x.Characteristic.Stamps)
                        .SelectMany(x => x.ReferencedCadStamps)
                        .Distinct()
                        .ToList();

                    // Keeps the document versions that some characteristic references, limited to
                    // the plan's list. A document version with no referenced characteristic gets
                    // no plan entry.
                    var versions = references
                        .Select(x => x.Version)
                        .Where(d => planVersion.DocumentVersions.Contains(d))
                        .Distinct().ToList();

                    var jsonDocuments = new List<JsonExportPlan>();
                    foreach (var version in versions)
                    {
                        var document = Mapper.Map<JsonExportPlan>(version.Document);
                        // Index and revision come from the document version and override whatever
                        // the document mapping produced.
                        document.Index = version.Index;
                        document.Revision = version.Revision;
                        // The CAD model extent is used only when the mapped document has none.
                        // Quadrant information always comes from CAD.
                        document.Extent = document.Extent ?? _cadCommandsScoper.Get(version).ViewerModelExtents();
                        document.QuadrantInformation = _cadCommandsScoper.Get(version).ExportCharacteristicQuadrant();
                        jsonDocuments.Add(document);
                    }

                    // A characteristic is exported when there is no filter, when the filter is not
                    // marked UseForExport, or when it matches the filter.
                    var jsonCharacteristics = GetJsonExportCharacteristics(references.Select(x => x.Characteristic).Where(c => filter == null || filter.UseForExport == false || filter.MatchFilter(c)).ToArray(), languageCode, planVersion, referencedCadStamps);

                    foreach (var jc in jsonCharacteristics)
                    {
                        // Line breaks in texts become HTML breaks, so on Windows "A\r\nB" becomes
                        // "A<br/>B".
                        jc.PositionText = jc.PositionText?.Replace(Environment.NewLine, "<br/>");
                        if (!jc.Stamps.NotNullAny()) continue;

                        foreach (var stamp in jc.Stamps)
                        {
                            stamp.Text = stamp.Text.Replace(Environment.NewLine, "<br/>");
                        }
                    }

                    // All data rows in the table are mapped, with no restriction to this plan.
                    var jsonDataRow = Mapper.Map<DataRow[], ICollection<JsonExportDataRow>>(context.DataRows.ToArray(), opts =>
                    {
                        opts.Items["tableService"] = _tableService;
                        opts.Items["characteristicClassesExt"] = _masterData.LoadCharacteristicClassesExt();
                    });

                    // ComparisonMode and MeasurementDataType are fixed here. TableVersion comes
                    // from the tolerance table service.
                    return new JsonExportRoot
                    {
                        ExportFormatVersion = new FormatVersion { Major = VersionMajor, Minor = VersionMinor },
                        InfraConvertVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion,
                        Project = Mapper.Map<JsonExportProject>(project),
                        Language = languageCode,
                        ComparisonMode = false,
                        ReferenceFrame = Mapper.Map<JsonExportReferenceFrame>(project.ReferenceFrame),
                        Measureplan = jsonDocuments,
                        Characteristics = jsonCharacteristics,
                        SpecialCategories = jsonSpecialCategories,
                        CharacteristicTags = jsonCharacteristicTags,
                        MeasurementDataType = MeasurementDataType.CMM,
                        DataRows = jsonDataRow,
                        TableVersion = _tableService.GetDatabaseVersion()
                    };
                });
            }
            catch (Exception ex)
            {
                _dialogService.ShowExceptionDialog(ex);
                return null;
            }
        }

        private void AddSplittedCharacteristics(ICollection<Characteristic> queryList)
        {
            _logger.Trace(nameof(AddSplittedCharacteristics));

            if (queryList == null) return;

            var toBeRemoved = new List<Characteristic>();
            var toBeAdded = new List<Characteristic>();
            // Each characteristic with Count above 1 is replaced by Count copies. A null entry, or
            // a Count of 0 or 1, is left untouched.
            foreach (var c in queryList)
            {
                if (c == null || c.Count <= 1) continue;
                toBeRemoved.Add(c);
                var characteristicNumbers = string.Empty;
                var postfixCounter = 1;

                for (var k = 1; k <= c.Count; k++)
                {
                    if (!string.IsNullOrWhiteSpace(characteristicNumbers))
                        characteristicNumbers += "\r\n";

                    // Searches upward from the counter for the first postfix ".n" that is not
                    // already in use; the number defaults to 1 when CharacteristicNumber is null.
                    // Example: Postfix "A", Count 3, with "A.2" already used, gives copies ".1",
                    // ".3" and ".4".
                    var usedNumberForLookUp = new UsedNumberEntry(c.Prefix, c.CharacteristicNumber ?? 1, c.Postfix + $".{postfixCounter}", Guid.Empty, Guid.Empty, Guid.Empty);
                    while (_characteristicLogic.UsedNumberExists(usedNumberForLookUp, false, null))
                    {
                        postfixCounter++;
                        usedNumberForLookUp.uniqueNumber.Postfix = c.Postfix + $".{postfixCounter}";
                    }

                    var newChar = c.ShallowCopy();
                    // Index holds only the ".n" suffix, not the full postfix.
                    newChar.Index = $".{postfixCounter}";
                    // Only the first stamp of the original is carried over, keeping its Id and
                    // references. Its text gets the copy's suffix, so "12" becomes "12.3".
                    var s = c.Stamps.First();
                    newChar.Stamps = new[]
                    {
                        new Stamp
                        {
                            Id = s.Id,
                            Characteristic = newChar,
                            CharacteristicId = newChar.Id,
                            CompareSourceId = s.CompareSourceId,
                            CustomProperties = s.CustomProperties,
                            DrawingCoordinate = s.DrawingCoordinate,
                            ReferencedCadStamps = s.ReferencedCadStamps,
                            StampTemplate = s.StampTemplate,
                            StampTemplateId = s.StampTemplateId,
                            Text = s.Text + newChar.Index
                        }
                    };

                    toBeAdded.Add(newChar);
                    // Moving past the value just taken keeps the next copy from reusing it.
                    postfixCounter++;
                }
            }

            // Removal and addition wait until the loop ends, because changing a List while it is
            // being enumerated throws.
            foreach (var c in toBeRemoved)
            {
                if (c != null) queryList.Remove(c);
            }

            foreach (var c in toBeAdded)
            {
                if (c != null) queryList.Add(c);
            }
        }

        private Dictionary<Guid, Coordinate> GetCharacteristicCoordinates(InspectionPlanVersion planVersion)
        {
            // Returns null when there is no plan. Otherwise it returns a map from characteristic
            // id to drawing coordinates, built from all of the plan's document versions.
            if (planVersion == null) return null;

            var result = new Dictionary<Guid, Coordinate>();

            foreach (var documentVersion in planVersion.DocumentVersions)
            {
                if (documentVersion == null) continue;
                // Any failure while reading one document's quadrants is swallowed, including Add
                // meeting a characteristic id that is already present. Entries added before the
                // failure stay, and later documents are still read.
                try
                {
                    var quadrants = _cadCommandsScoper.Get(documentVersion)
                        .ExportCharacteristicQuadrant();
                    foreach (var quadrant in quadrants)
                    {
                        if (quadrant == null) continue;
                        result.Add(quadrant.CharacteristicId, quadrant.Coordinates);
                    }
                }
                catch
                {
                    // ignored
                }
            }

            return result;
        }

        /// <summary>
        /// Returns null when there is no plan. Otherwise the per-document overload fills one shared
        /// dictionary for each non-null document version.
        /// </summary>
        private Dictionary<string, Tuple<CadStamp, double>> GetCadStamps(InspectionPlanVersion planVersion, ICollection<ReferencedCadStamp> completeReferencedCadStamps)
        {
            if (planVersion == null) return null;

            var result = new Dictionary<string, Tuple<CadStamp, double>>();

            foreach (var documentVersion in planVersion.DocumentVersions)
            {
                if (documentVersion == null) continue;

                GetCadStamps(documentVersion, result, completeReferencedCadStamps);
            }

            return result;
        }

        private void GetCadStamps(DocumentVersion documentVersion, Dictionary<string, Tuple<CadStamp, double>> cadStamps, ICollection<ReferencedCadStamp> completeReferencedCadStamps)
        {
            if (documentVersion == null) return;
            if (cadStamps == null) return;

            // Only references whose VersionId equals this document version's id are passed on.
            var referencedCadStamps = completeReferencedCadStamps
                .Where(crcs => crcs.VersionId == documentVersion.Id);

            var target = _settingsManager.Settings.GraphicsExportDrawing;
            // Width and height come from the image options of the drawing graphics export setting
            // and stay 0 when none are set.
            uint width = 0, height = 0;

            if (target.Value?.ImageOptions != null)
            {
                width = target.Value.ImageOptions.Width;
                height = target.Value.ImageOptions.Height;
            }

            this.PopulateCadStampDictionary(documentVersion, referencedCadStamps, _cadCommandsScoper, cadStamps, width, height);
        }

        /// <summary>
        /// Serializes a root object to JSON.
        /// </summary>
        public string SerializeJsonFromRoot(object root, string encoding)
        {
            if (root == null) return string.Empty;

            var settings = new JsonSerializerSettings();
            var decimalConverter = new DecimalJsonConverter();
            settings.Converters.Add(decimalConverter);

            switch (encoding)
            {
                case "ASCII":
                    settings.StringEscapeHandling = StringEscapeHandling.EscapeNonAscii;
                    return JsonConvert.SerializeObject(root, Formatting.Indented, settings);

                default:
                    return JsonConvert.SerializeObject(root, Formatting.Indented, settings);
            }
        }

        private static void SaveJsonToFile(string json, string filePath)
        {
            // A blank path writes nothing.
            if (string.IsNullOrWhiteSpace(filePath)) return;

            var directory = Path.GetDirectoryName(filePath);
            // GetDirectoryName gives null for a root path such as "C:\", and then nothing is
            // written. For a bare name such as "out.json" it gives an empty string, and the file
            // is written relative to the current directory without creating a folder.
            if (directory == null) return;

            if (directory != "" && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // Overwrites any existing file. WriteAllText without an encoding argument writes UTF-8
            // without a byte order mark.
            File.WriteAllText(filePath, json);
        }
    }
}
