/*
 * Turns the characteristics of one inspection plan version into flat TableExportCharacteristic
 * rows for table exports, one row per stamp. GetTableCharacteristics runs inside a database call.
 * It loads the characteristics, asks the user to confirm when an exported characteristic's class
 * has no requirement template, and then collects drawing quadrants and CAD stamp geometry for each
 * document version. CreateTableExportCharacteristic fills each row from the characteristic, its
 * stamp and those lookups, using the small Get helpers for positions, labels, classes, tags and
 * categories. When multi-characteristic splitting is enabled, rows with a count above one are then
 * expanded into numbered parts.
 */
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataClasses;
using Telvatec.Syretia.CrossCutting.DataClasses.Json;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.CrossCutting.Settings;
using Telvatec.Syretia.Data.DatabaseContext;
using Telvatec.Syretia.Logic.CadCommands.Contract;
using Telvatec.Syretia.Logic.DataAnalyzer;
using Telvatec.Syretia.Logic.Exporter.Contract;
using Telvatec.Syretia.Logic.Exporter.Extensions;
using Telvatec.Syretia.Logic.LicenseChecker.Contract;
using Telvatec.Syretia.Ui.Interactivity.Contract;
using Telvatec.Syretia.Logic.ToleranceTableService.Contract;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Telvatec.Syretia.Logic.DataClasses;
using System.Text.RegularExpressions;

namespace Telvatec.Syretia.Logic.Exporter
{
    /// <summary>
    /// Holds only readonly injected services. Every lookup an export needs is built inside the call
    /// and handed down as a parameter, so no state is carried from one export to the next.
    /// </summary>
    public class TableCreator
    {
        #region fields

        /// <summary>
        /// Gives the CAD commands for a document version. It is used directly for the quadrant
        /// export and is also passed to PopulateCadStampDictionary for stamp geometry.
        /// </summary>
        private readonly ICadCommandsScoper _cadCommandsScoper;
        /// <summary>
        /// Produces the raw label text, which GetLabel then cleans up.
        /// </summary>
        private readonly ICharacteristicCreatorFillProperties _creatorFillProperties;
        /// <summary>
        /// Assembles a row's requirement text from the characteristic, the language and a
        /// requirement template.
        /// </summary>
        private readonly ICharacteristicCreatorSettings _creatorSettings;
        /// <summary>
        /// Its demo flag makes GetDbCharacteristics limit the query to five characteristics.
        /// </summary>
        private readonly ILicenseChecker _licenseChecker;
        private readonly ILogging _logger;
        private readonly ILocalization _localization;
        /// <summary>
        /// Source of the characteristic classes. Their requirement templates decide whether the
        /// confirmation dialog appears and which template a row uses.
        /// </summary>
        private readonly IMasterData _masterData;
        /// <summary>
        /// Resolves a tolerance table id to the table whose name goes into the row.
        /// </summary>
        private readonly IToleranceTableService _tableService;
        /// <summary>
        /// Shows the missing-template confirmation and any exception raised while exporting
        /// quadrants.
        /// </summary>
        private readonly IDialogService _dialogService;
        /// <summary>
        /// Supplies the settings read throughout: minimum stamp digits, the splitting flag, drawing
        /// image size, stamp extension and format, significant digits and stamp file names.
        /// </summary>
        private readonly ISettingsManager _settingsManager;
        /// <summary>
        /// The whole body of GetTableCharacteristics runs through this proxy against a single
        /// database context.
        /// </summary>
        private readonly DatabaseContextProxy _databaseContextProxy;
        /// <summary>
        /// Consulted only while splitting, to test whether a sub-number is already in use.
        /// </summary>
        private readonly ICharacteristicLogic _characteristicLogic;

        #endregion

        #region constructors

        /// <summary>
        /// Each dependency except characteristicLogic is checked and throws ArgumentNullException
        /// when null.
        /// </summary>
        public TableCreator(ILogging logger,
                            ICadCommandsScoper cadCommandsScoper,
                            IToleranceTableService tableService,
                            ICharacteristicCreatorFillProperties creatorFillProperties,
                            ICharacteristicCreatorSettings creatorSettings,
                            ILicenseChecker licenseChecker,
                            ICharacteristicLogic characteristicLogic,
                            ISettingsManager settingsManager,
                            IMasterData masterData,
                            ILocalization localization,
                            IDialogService dialogService, 
                            DatabaseContextProxy databaseContextProxy)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _cadCommandsScoper = cadCommandsScoper ?? throw new ArgumentNullException(nameof(cadCommandsScoper));
            _tableService = tableService ?? throw new ArgumentNullException(nameof(tableService));
            _creatorFillProperties =
                creatorFillProperties ?? throw new ArgumentNullException(nameof(creatorFillProperties));

            _creatorSettings = creatorSettings ?? throw new ArgumentNullException(nameof(creatorSettings));
            _licenseChecker = licenseChecker ?? throw new ArgumentNullException(nameof(licenseChecker));
            _masterData = masterData ?? throw new ArgumentNullException(nameof(masterData));
            _localization = localization ?? throw new ArgumentNullException(nameof(localization));
            _dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
            _databaseContextProxy = databaseContextProxy ?? throw new ArgumentNullException(nameof(databaseContextProxy));
            _characteristicLogic = characteristicLogic;

            _settingsManager = settingsManager ?? throw new ArgumentNullException(nameof(settingsManager));
        }
        #endregion

        #region public methods 

        /// <summary>
        /// Returns the rows for planVersion, ordered by SortNumberForJsonExport and then
        /// StampNumberFullForSorting. There is one row per non-null stamp of each characteristic
        /// that passes filter. valueFilter is applied to most text fields, while
        /// replaceNonAnsiChars affects only the label. languageCode selects localized names and
        /// must be a valid culture name for GetLabel. A row can be null when its characteristic or
        /// the CAD stamps are missing. If the user declines the missing-template dialog, an
        /// exception carrying the listing is thrown.
        /// </summary>
        public List<TableExportCharacteristic> GetTableCharacteristics(InspectionPlanVersion planVersion, string languageCode, Func<string, string> valueFilter, bool replaceNonAnsiChars, ExportFilterNode filter = null)
        {
            _logger.Trace("GetTableCharacteristics");


            // A null plan version yields null rather than an empty list.
            return _databaseContextProxy.ExecuteDbFunc(context =>
            {
                // assemble the query
                if (planVersion is null)
                    return null;

                // A null result ends the export with null before any dialog or CAD access.
                List<Characteristic> dbCharacteristics = GetDbCharacteristics(planVersion, context);

                if (dbCharacteristics == null)
                    return null;
                
                // Loaded once per export. Each characteristic's class is then found by Id with a
                // linear search over this collection.
                ICollection<CharacteristicClassExt> customerCharacteristicsClases = _masterData.LoadCharacteristicClassesExt();
                // Collected from the CAD documents of every document version of the plan.
                // GetCoordinates later reads it using a stamp's id.
                Dictionary<Guid, Coordinate> coordinates = GetCharacteristicsCoordinates(planVersion);
                // All referenced CAD stamps are read untracked in one query. GetCadStamps then
                // filters them in memory for each document version.
                List<ReferencedCadStamp> referencedCadStampsLocal = context.ReferencedCadStamps.AsNoTracking().ToList();
                
                // The stamps are keyed by CAD handle. Item1 is the CAD stamp and Item2 is its
                // radius factor, which is read by GetRadius.
                Dictionary<string, Tuple<CadStamp, double>> cadStamps = GetCadStamps(planVersion, referencedCadStampsLocal);
                // Rows are appended here in export order. The splitting step may later rebuild
                // this same list in place.
                List<TableExportCharacteristic> queryList = new List<TableExportCharacteristic>();

#pragma warning disable S3267
                // This ordering fixes the row order of the table. Null entries are dropped here,
                // so the loops below can dereference the characteristics.
                var exportCharacteristics = dbCharacteristics.Where(c => c != null)
                                                             .OrderBy(c => c.SortNumberForJsonExport)
                                                             .ThenBy(c => c.StampNumberFullForSorting).ToList();
#pragma warning restore S3267
                // First check if export would have any parts where a requirement template ist missing
                {
                    // Characteristics without a template are kept so the message can list them
                    // under their class.
                    List<Characteristic> missingRequirementChClasses = new List<Characteristic>();
                    // A set is used so each class appears only once in the message. Duplicates are
                    // judged by CharacteristicClass equality.
                    HashSet<CharacteristicClass> foundChCl = new HashSet<CharacteristicClass>();
                    // This uses the same filter condition as the export loop below, so only
                    // characteristics that will actually be exported can trigger the dialog.
                    foreach (var chClass in exportCharacteristics)
                    {
                        // With no filter, or a filter not marked for export, every characteristic
                        // is exported.
                        if (filter == null ||
                           filter.UseForExport == false ||
                           filter.MatchFilter(chClass))
                        {
                            // Through the null-conditional, a class missing from the loaded
                            // classes counts as lacking a template, just like a class with a null
                            // template.
                            CharacteristicClassExt ccExt = customerCharacteristicsClases.FirstOrDefault(x => x.Id == chClass.ClassId);
                            if (ccExt?.RequirementTemplate == null)
                            {
                                missingRequirementChClasses.Add(chClass);
                                foundChCl.Add(chClass.Class);
                            }
                        }
                    }

                    // The dialog appears only when at least one exported characteristic lacks a
                    // template. Otherwise the export goes on without asking.
                    if (foundChCl.Count != 0)
                    {
                        // The required "\n" should appear here. Therefore the text above does not use DialogService default functions.
                        string missingRequirementTemplate = "Your current characteristicClasses.json does not fit to the project.\n" +
                                                            "Couldn't find Requirement template for CharacteristicClasses:";

                        // One block is built per class: a line with its friendly name and id, then
                        // one indented line for each affected characteristic.
                        foreach (CharacteristicClass currCharClass in foundChCl)
                        {
                            missingRequirementTemplate += "\n" + currCharClass.FriendlyName +
                                                          " Id: " + currCharClass.Id + " used by";

                            // The affected characteristics of this class are listed in the same
                            // order the export itself uses.
                            var sortedChars = missingRequirementChClasses
                                              .Where(x => x.ClassId == currCharClass.Id)
                                              .OrderBy(c => c.SortNumberForJsonExport)
                                              .ThenBy(c => c.StampNumberFullForSorting)
                                              .ToList();

                            foreach (var currChar in sortedChars)
                            {
                                // The document title comes from the first document version of the
                                // plan that any of the characteristic's referenced CAD
                                // characteristics points to. If none matches, the title part of
                                // the line is left empty.
                                var foundDoc = planVersion.DocumentVersions.Where(x => currChar.ReferencedCadCharacteristics.Any(r => r.VersionId == x.Id))
                                                                           .FirstOrDefault();

                                // The stamp number is formatted using the configured minimum
                                // number of stamp digits.
                                missingRequirementTemplate += "\n    Characteristic " + currChar.StampNumberFull(_settingsManager.Settings.MinimumStampNumberDigits.Value) + " of document: " + foundDoc?.Title;
                            }
                        }

                        // Only Message and DialogTitle are set, so the icon passed on is whatever
                        // the settings object holds by default.
                        var dialogsettings = new MessageBoxSettings();
                        dialogsettings.Message = missingRequirementTemplate + "\n" +
                                                 " Continue with default title for designated characteristics?";
                        dialogsettings.DialogTitle = "Missing requirement template";
                        // With OkCancel the user can only continue with the fallback templates or
                        // abort the export.
                        var result = _dialogService.ShowConfirmation(dialogsettings.Message,
                                                                     dialogsettings.DialogTitle,
                                                                     MessageBoxButtonEnum.OkCancel,
                                                                     dialogsettings.Icon);

                        // Anything other than an explicit confirmation, including a null result,
                        // aborts the export by throwing an exception that carries the listing.
                        if (result.Confirmed != true)
                        {
                            // The text is added again, to have it here
                            throw new Exception(missingRequirementTemplate);
                        }
                    }
                }

                // A second pass over the same ordered list. Rows are appended in characteristic
                // order, and the stamps of one characteristic follow in their stored order.
                foreach (var dbCharacteristic in exportCharacteristics)
                {
                    if (filter == null ||
                       filter.UseForExport == false ||
                       filter.MatchFilter(dbCharacteristic))
                    {
                        // Was already checked above
                        CharacteristicClassExt ccExt = customerCharacteristicsClases.FirstOrDefault(x => x.Id == dbCharacteristic.ClassId);
                        // The template decides which parts AssembleRequirement puts into the row's
                        // requirement text.
                        string requirementTemplate = ccExt?.RequirementTemplate;
                        if (requirementTemplate == null)
                        {
                            // These are the fallback templates used after the user agreed to
                            // continue. Attributive characteristics get text and reporting only;
                            // all others get the numeric fields.
                            if (dbCharacteristic.IsAttributiveType)
                                requirementTemplate = "{TXT} {REP}";
                            else
                                requirementTemplate = "{N} {F} {M} {SPC}{UT+} {LT+} {REP}";
                        }

                        // Each stamp gets its own row built from the same characteristic. The
                        // drawing sheet is the original file name of the version behind the
                        // stamp's first referenced CAD stamp, or null. The full loaded list is
                        // passed so the lookup by id covers every characteristic.
                        var tableExportCharacteristics = dbCharacteristic.Stamps
                                                                       .Where(dbStamp => dbStamp != null)
                                                                       .Select(dbStamp => CreateTableExportCharacteristic(dbStamp,
                                                                                                                          dbCharacteristics,
                                                                                                                          languageCode,
                                                                                                                          coordinates,
                                                                                                                          cadStamps,
                                                                                                                          requirementTemplate,
                                                                                                                          dbStamp.ReferencedCadStamps.FirstOrDefault()?.Version?.OriginalFileName,
                                                                                                                          valueFilter,
                                                                                                                          replaceNonAnsiChars,
                                                                                                                          planVersion));


                        // Null rows from CreateTableExportCharacteristic are added to the result
                        // as well.
                        queryList.AddRange(tableExportCharacteristics);
                    }
                }

                // Splitting runs last, on the finished rows, and keeps their order.
                if (_settingsManager.Settings.MultiCharacteristicSplitt)
                    AddSplittedCharacteristics(queryList);

                return queryList;


            });
        }

        

        #endregion

        #region private methods 

        /// <summary>
        /// Expands each row whose Count is above one into Count parts, rewriting the list in place.
        /// For example, a row with Count 3 and stamp text "5" becomes rows with stamp text "5.1",
        /// "5.2" and "5.3" when none of those sub-numbers is used yet. A null list is left
        /// untouched.
        /// </summary>
        private void AddSplittedCharacteristics(ICollection<TableExportCharacteristic> queryList)
        {
            _logger.Trace("AddSplittedCharacteristics");

            if (queryList == null)
                return;

            // The list is copied and then cleared so it can be rebuilt in place in the same order.
            // Rows with a count of 1 or less, and null rows, go back unchanged at their original
            // position.
            List<TableExportCharacteristic> originalCharacteristics = new List<TableExportCharacteristic>(queryList);
            queryList.Clear();
            
            foreach (TableExportCharacteristic chr in originalCharacteristics)
            {
                if (chr == null || chr.Count <= 1)
                {
                    queryList.Add(chr);
                }
                else
                {
                    // The sub-index starts at 1 for each row and is not reset between its parts.
                    int subChIdx = 1;

                    // nIdx only counts how many parts are made. The number each part receives
                    // comes from subChIdx.
                    for(int nIdx = 1; nIdx <= chr.Count; nIdx++)
                    {
                        // by default for a design reason an user case is possible: 001.1 and main Uchar 001 already exists
                        UsedNumberEntry nextPossibleNr = new UsedNumberEntry(chr.Prefix, chr.CharacteristicNumber, chr.Postfix + $".{subChIdx}", Guid.Empty, Guid.Empty, Guid.Empty);

                        // The index is shared by all parts of one row and only ever grows, so the
                        // parts stay in ascending order and skip every used number. Example: count
                        // 3, base postfix "" and ".1" already used gives the parts .2, .3 and .4.
                        while (_characteristicLogic.UsedNumberExists(nextPossibleNr, false))
                        {
                            subChIdx++;
                            nextPossibleNr.uniqueNumber.Postfix = chr.Postfix + $".{subChIdx}";
                        }

                        // Each part is a shallow copy of the row. Only the stamp text gets the
                        // ".n" suffix; prefix, number and postfix stay those of the parent row.
                        TableExportCharacteristic chrPart = chr.ShallowCopy();
                        chrPart.StampText += $".{subChIdx}";
                        queryList.Add(chrPart);
                        // This advances past the number just assigned so the next part does not
                        // reuse it.
                        subChIdx++;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the handle-keyed CAD stamp lookup for the plan. It calls
        /// PopulateCadStampDictionary once per non-null document version, and every version writes
        /// into the same dictionary. It returns null for a null plan and an empty dictionary when
        /// nothing is found; an empty result later makes every row null.
        /// </summary>
        private Dictionary<string, Tuple<CadStamp, double>> GetCadStamps(InspectionPlanVersion planVersion, IList<ReferencedCadStamp> completeReferencedCadStamps)
        {
            if (planVersion == null)
                return null;

            var cadStamps = new Dictionary<string, Tuple<CadStamp, double>>();

            foreach (var documentVersion in planVersion.DocumentVersions)
            {
                if (documentVersion != null)
                {
                    // This filter is deferred and runs over the preloaded list only when
                    // PopulateCadStampDictionary enumerates it.
                    var referencedCadStamps = completeReferencedCadStamps.Where(crcs => crcs.VersionId == documentVersion.Id);
                    // The drawing export settings are read again for each document, but the same
                    // values apply to all of them.
                    ObservableValue<TargetParameter> targetPara = _settingsManager.Settings.GraphicsExportDrawing;
           
                    // Width and height stay 0 when no drawing image options are configured, and
                    // are passed on as 0.
                    uint width = 0;
                    uint height = 0;
                    if (targetPara.Value?.ImageOptions != null)
                    {
                        width = targetPara.Value.ImageOptions.Width;
                        height = targetPara.Value.ImageOptions.Height;
                    }

                    // Fills cadStamps for this document version from its referenced CAD stamps,
                    // using the configured image width and height.
                    this.PopulateCadStampDictionary(documentVersion,
                                                    referencedCadStamps,
                                                    _cadCommandsScoper,
                                                    cadStamps,
                                                    width,
                                                    height);
                }
            }

            return cadStamps;
        }

        /// <summary>
        /// Loads, untracked, every non-deleted characteristic linked to the plan version. The
        /// Includes bring in the stamps, CAD references and versions, classes, categories, tags and
        /// localized properties that the template check and the row builders read after the query
        /// has run.
        /// </summary>
        private List<Characteristic> GetDbCharacteristics(InspectionPlanVersion planVersion, Telvatec.Syretia.Data.DatabaseContext.DatabaseContext context)
        {
            var baseQuery = context.Characteristics
                                       .AsNoTracking()
                                       .Include(x => x.ReferencedCadCharacteristics)
                                       .Include(x => x.LocalizedProperties)
                                       .Include(x => x.Stamps).ThenInclude(s => s.ReferencedCadStamps).ThenInclude(r => r.Version).ThenInclude(v => v.InspectionPlanVersion)
                                       .Include(x => x.Stamps).ThenInclude(x => x.StampTemplate)
                                       .Include(x => x.Stamps).ThenInclude(x => x.ReferencedCadStamps).ThenInclude(x => x.Version)
                                       .Include(x => x.Class).ThenInclude(x => x.LocalizedProperties)
                                       .Include(x => x.SpecialCategory).ThenInclude(x => x.LocalizedProperties)
                                       .Include(x => x.TaggedCharacteristics).ThenInclude(x => x.CharacteristicTag).ThenInclude(x => x.LocalizedProperties)
                                       .Include(x => x.TaggedCharacteristics).ThenInclude(x => x.CharacteristicTag).ThenInclude(x => x.LocalizedProperties)
                                       .Include(c => c.ReferencedCadCharacteristics).ThenInclude(r => r.Version);

            // Only characteristics that are not deleted and are linked to this plan version are
            // loaded, ordered by number. In demo mode the result is cut to the first five by that
            // order.
            IQueryable<Characteristic> query = baseQuery.Where(x => x != null)
                                                    .Where(x => x.Deleted == false)
                                                    .Where(x => x.CharacteristicInspectionPlanVersions.Any(y => y.InspectionPlanVersion.Id.Equals(planVersion.Id)))
                                                    .OrderBy(x => x.CharacteristicNumber);

            if (_licenseChecker.IsDemo)
            {
                query = query.Take(5);
            }


            // Materialized here so both passes in GetTableCharacteristics work on an in-memory
            // list.
            return query.ToList();
        }

        /// <summary>
        /// Builds one row for a stamp from its characteristic. Text fields go through
        /// RemoveLineBreaks and textFilter, numeric fields are parsed with the invariant culture,
        /// and geometry comes from the stamp's CAD stamp. For attributive characteristics, the
        /// nominal, tolerance, limit, unit, table, reference, min-max and condition fields are all
        /// null.
        /// </summary>
        private TableExportCharacteristic CreateTableExportCharacteristic(Stamp stamp,
                                                                           IList<Characteristic> dbCharacteristics,
                                                                           string languageCode,
                                                                           IReadOnlyDictionary<Guid, Coordinate> coordinates,
                                                                           IReadOnlyDictionary<string, Tuple<CadStamp, double>> cadStamps,
                                                                           string requirementTemplate,
                                                                           string filename,
                                                                           Func<string, string> textFilter,
                                                                           bool replaceNonAnsiChars,
                                                                           InspectionPlanVersion planVersion)
        {
            _logger.Trace("CreateTableExportCharacteristic");

            // SingleOrDefault throws if two loaded characteristics share this stamp's
            // characteristic id. It returns null when there is none, and the row is then null.
            Characteristic characteristic = (stamp != null) ? dbCharacteristics.SingleOrDefault(c => c.Id == stamp.Characteristic.Id) : null;

            if (characteristic == null)
            {
                _logger.Error("Characteristic not found in CreateTableExportCharacteristic");
                return null;  // Can not do anything, if there is no characteristic to this stamp
            }

            // When no document yields CAD stamps, every row becomes null. The caller adds such
            // nulls to the result unchanged.
            if (cadStamps == null || cadStamps.Count == 0)
            {
                _logger.Error("CadStamps not found in CreateTableExportCharacteristic");
                return null;  // Can not do anything, if there are no Cad stamps
            }

            // The last used stamp image extension takes precedence over the configured stamp
            // export format.
            string extension = _settingsManager.LastStampExtension.Value;


            // An empty last stamp extension falls back to the configured stamp export format, and
            // then to empty.
            if (extension == "")
                extension = _settingsManager.Settings.GraphicsExportStamps?.Value?.Format ?? "";
            // This is the stamp file name without an extension. The lowercased extension is
            // appended below to form CharacteristicGraphic.
            string stampfilename = _settingsManager.GetStampExportFilename(stamp, planVersion);

            // An attributive characteristic skips every numeric and tolerance field set below.
            bool isAttributiveType = characteristic.IsAttributiveType;
            // A limit is produced whenever a nominal value or the matching tolerance is present.
            // With only a tolerance, the limit is the tolerance itself, because the nominal then
            // does not parse.
            bool upperLimitExists = !string.IsNullOrEmpty(characteristic.NominalValue) ||
                                    !string.IsNullOrEmpty(characteristic.UpperTolerance);
            bool lowerLimitExists = !string.IsNullOrEmpty(characteristic.NominalValue) ||
                                    !string.IsNullOrEmpty(characteristic.LowerTolerance);

            // The numeric fields hold parsed decimals, while NominalText and the tolerance texts
            // keep the stored strings; for angle characteristics those strings go through
            // AngleConverter.EnsureAngle. Value passes the text through ReplaceDiameterChar before
            // filtering. CharacteristicNumber falls back to 1 when unset. DrawingSheet and
            // CharacteristicGraphic do not go through textFilter.
            var exportCharacteristic = new TableExportCharacteristic
            {
                CharacteristicType = _localization.GetLocalizedStringFromResource("CharacteristicDetails",
                                                                                  $"Type{Enum.GetName(typeof(CharacteristicTypesEnum), characteristic.CharacteristicType)}").RemoveLineBreaks(),
                Value = textFilter(ReplaceDiameterChar(characteristic.Text)).RemoveLineBreaks(),
                NominalValue = string.IsNullOrWhiteSpace(characteristic.NominalValue) || isAttributiveType
                    ? null
                    : ProcessValue(characteristic.NominalValue),
                UpperTolerance = string.IsNullOrWhiteSpace(characteristic.UpperTolerance) || isAttributiveType
                    ? null
                    : ProcessValue(characteristic.UpperTolerance),
                LowerTolerance = string.IsNullOrWhiteSpace(characteristic.LowerTolerance) || isAttributiveType
                    ? null
                    : ProcessValue(characteristic.LowerTolerance),
                NominalText = string.IsNullOrWhiteSpace(characteristic.NominalValue) || isAttributiveType
                    ? null
                    : (characteristic.IsAngle() ? AngleConverter.EnsureAngle(characteristic.NominalValue)
                       : characteristic.NominalValue),
                UpperToleranceText = string.IsNullOrWhiteSpace(characteristic.UpperTolerance) || isAttributiveType
                    ? null
                    : (characteristic.IsAngle()
                        ? AngleConverter.EnsureAngle(characteristic.UpperTolerance)
                        : characteristic.UpperTolerance),
                LowerToleranceText = string.IsNullOrWhiteSpace(characteristic.LowerTolerance) || isAttributiveType
                    ? null
                    : (characteristic.IsAngle()
                        ? AngleConverter.EnsureAngle(characteristic.LowerTolerance)
                        : characteristic.LowerTolerance),
                ToleranceTableColumn = isAttributiveType ? null : textFilter(characteristic.ToleranceTableColumn.RemoveLineBreaks()),
                Fit = textFilter(characteristic.Fit.RemoveLineBreaks()),
                UpperLimit = isAttributiveType || upperLimitExists == false ? null : ProcessValuesAndAdd(characteristic.NominalValue, characteristic.UpperTolerance),
                LowerLimit = isAttributiveType || lowerLimitExists == false ? null : ProcessValuesAndAdd(characteristic.NominalValue, characteristic.LowerTolerance),
                StampText = textFilter(stamp.Text.RemoveLineBreaks()),
                ToleranceTable = characteristic.ToleranceTableId.HasValue && isAttributiveType == false
                    ? textFilter(_tableService.GetTable(characteristic.ToleranceTableId.Value)?.Name
                                                           .RemoveLineBreaks())
                    : null,
                Label = textFilter(GetLabel(characteristic, languageCode, replaceNonAnsiChars).RemoveLineBreaks()),
                Comment = textFilter(GetComment(characteristic, languageCode).RemoveLineBreaks()),
                Count = characteristic.Count,
                Class = textFilter(GetClassName(characteristic, languageCode).RemoveLineBreaks()),
                DrawingQuadrant =
                    textFilter(GetCoordinates(stamp, coordinates).RemoveLineBreaks()),
                CharacteristicGraphic = string.Concat(stampfilename, ".", extension.ToLower()).RemoveLineBreaks(),
                CharacteristicTypeId = GetCharacteristicKind(characteristic),
                CharacteristicClassId = GetCharacteristicClassId(characteristic),
                CharacteristicId = textFilter(GetCharacteristicId(characteristic).RemoveLineBreaks()),
                SpecialCategoryId = GetCharacteristicTypeId(characteristic),
                SpecialCategoryGuid = characteristic.SpecialCategory?.Id.ToString(),
                SpecialCategoryText = textFilter(GetCharacteristicTypeText(characteristic).RemoveLineBreaks()),
                Tags = textFilter(GetTagName(characteristic, languageCode).RemoveLineBreaks()),
                Requirement = textFilter(_creatorSettings.AssembleRequirement(characteristic,
                                                                              languageCode,
                                                                              requirementTemplate).RemoveLineBreaks()),
                PositionX = GetPositionX(stamp, cadStamps),
                PositionY = GetPositionY(stamp, cadStamps),
                TargetX = GetTargetX(stamp, cadStamps),
                TargetY = GetTargetY(stamp, cadStamps),
                Radius = GetRadius(stamp, cadStamps),
                Reference = string.IsNullOrWhiteSpace(characteristic.Reference) || isAttributiveType
                                ? null
                                : textFilter(characteristic.Reference.RemoveLineBreaks()),
                DrawingSheet = filename.RemoveLineBreaks(),
                NominalUnit = isAttributiveType ? null : textFilter(characteristic.NominalUnit.ToString().RemoveLineBreaks()),
                ToleranceUnit = isAttributiveType ? null : textFilter(characteristic.ToleranceUnit.ToString().RemoveLineBreaks()),
                ClassSymbol = textFilter(characteristic.GetSymbol().RemoveLineBreaks()),
                MinMax = isAttributiveType
                             ? null
                             : characteristic.MinMax == MinMaxEnum.None
                                 ? null
                                 : textFilter(characteristic.MinMax.ToString()).RemoveLineBreaks(),
                ConditionsString = isAttributiveType ? null : textFilter(characteristic.ConditionsString.RemoveLineBreaks()),
                Prefix = textFilter(characteristic.Prefix.RemoveLineBreaks()),
                CharacteristicNumber = characteristic.CharacteristicNumber.GetValueOrDefault(1),
                Postfix = textFilter(characteristic.Postfix.RemoveLineBreaks())
            };
            return exportCharacteristic;
        }

        /// <summary>
        /// Converts the string with AngleConverter.ConvertFromAngle using the two configured
        /// significant-digit settings, then parses it with NumberStyles.Any and the invariant
        /// culture, so a period is the decimal separator. Returns null when the result does not
        /// parse.
        /// </summary>
        private decimal? ProcessValue(string value)
        {
            if (!decimal.TryParse(AngleConverter.ConvertFromAngle(value, (int) _settingsManager.Settings.SignificantDigitsDefault.Value, (int) _settingsManager.Settings.SignificantDigitsOne.Value),
                                  NumberStyles.Any,
                                  CultureInfo.InvariantCulture,
                                  out decimal localvalue))
            {
                return null;
            }

            return localvalue;
        }

        /// <summary>
        /// Computes a limit from a nominal and a tolerance string. Both are converted and parsed
        /// exactly as in ProcessValue, so the limit follows the same rounding and culture rules as
        /// the separate value fields.
        /// </summary>
        public decimal? ProcessValuesAndAdd(string value1, string value2)
        {
            string convertedValue1 = AngleConverter.ConvertFromAngle(value1, (int) _settingsManager.Settings.SignificantDigitsDefault.Value, (int) _settingsManager.Settings.SignificantDigitsOne.Value);
            string convertedValue2 = AngleConverter.ConvertFromAngle(value2, (int) _settingsManager.Settings.SignificantDigitsDefault.Value, (int) _settingsManager.Settings.SignificantDigitsOne.Value);
            bool convertValue1 = decimal.TryParse(convertedValue1,
                                                  NumberStyles.Any,
                                                  CultureInfo.InvariantCulture,
                                                  out decimal localvalue1);
            
            bool convertValue2 = decimal.TryParse(convertedValue2,
                                                  NumberStyles.Any,
                                                  CultureInfo.InvariantCulture,
                                                  out decimal localvalue2);
            if (!convertValue1)
            {
                if (convertValue2)
                    return localvalue2;
                else
                    return null;
            }

            // Limit = nominal + tolerance, with both values parsed invariantly after angle
            // conversion. Example: "10" and "-0.2" give 9.8. If only one value parses, that value
            // alone is returned; if neither parses, the result is null.
            return convertValue2 ? localvalue1 + localvalue2 : localvalue1;
        }

        /// <summary>
        /// Returns the X of the CAD stamp's center, passed through Round. It is null when the
        /// stamp, the lookup, the CAD stamp or the center is missing.
        /// </summary>
        private double? GetPositionX(Stamp stamp, IReadOnlyDictionary<string, Tuple<CadStamp, double>> cadStamps)
        {
            _logger.Trace("GetPositionX");

            if (stamp == null)
                return null;

            if (cadStamps == null)
                return null;

            CadStamp cadStamp = GetCadStamp(stamp, cadStamps);

            if (cadStamp == null)
                return null;

            Point3D center = cadStamp.Center;

            if (center == null)
                return null;

            return center.X.Round();
        }

        /// <summary>
        /// Follows the same null chain as GetPositionX, taking the Y of the center.
        /// </summary>
        private double? GetPositionY(Stamp stamp, IReadOnlyDictionary<string, Tuple<CadStamp, double>> cadStamps)
        {
            _logger.Trace("GetPositionY");

            if (stamp == null)
                return null;

            if (cadStamps == null)
                return null;

            CadStamp cadStamp = GetCadStamp(stamp, cadStamps);

            if (cadStamp == null)
                return null;

            Point3D center = cadStamp.Center;

            if (center == null)
                return null;

            return center.Y.Round();
        }

        /// <summary>
        /// Target coordinates come from the CAD stamp's Destination rather than its Center, with
        /// the same null chain.
        /// </summary>
        private double? GetTargetX(Stamp stamp, IReadOnlyDictionary<string, Tuple<CadStamp, double>> cadStamps)
        {
            _logger.Trace("GetTargetX");

            if (stamp == null)
                return null;

            if (cadStamps == null)
                return null;

            CadStamp cadStamp = GetCadStamp(stamp, cadStamps);

            if (cadStamp == null)
                return null;

            Point3D destination = cadStamp.Destination;

            if (destination == null)
                return null;

            return destination.X.Round();
        }

        /// <summary>
        /// The Y counterpart of GetTargetX.
        /// </summary>
        private double? GetTargetY(Stamp stamp, IReadOnlyDictionary<string, Tuple<CadStamp, double>> cadStamps)
        {
            _logger.Trace("GetTargetY");

            if (stamp == null)
                return null;

            if (cadStamps == null)
                return null;

            CadStamp cadStamp = GetCadStamp(stamp, cadStamps);

            if (cadStamp == null)
                return null;

            Point3D destination = cadStamp.Destination;

            if (destination == null)
                return null;

            return destination.Y.Round();
        }

        /// <summary>
        /// Returns null only when the stamp or its template is missing. A stamp without a CAD stamp
        /// still gets a value, because the factor is then 0.
        /// </summary>
        private double? GetRadius(Stamp stamp, IReadOnlyDictionary<string, Tuple<CadStamp, double>> cadStamps)
        {
            _logger.Trace("GetRadius");

            if (stamp?.StampTemplate == null)
                return null;

            double radius = stamp.StampTemplate.Radius;

            double factor = GetRadiusFactor(stamp, cadStamps);

            // The radius is scaled by the per-document factor and 0.5 is added before rounding.
            // Example: radius 4 and factor 2.5 give 10.5 before rounding. When no CAD stamp is
            // found the factor is 0, so the value rounded is 0.5.
            return (radius * factor + 0.5).Round();
        }

        /// <summary>
        /// Gives the numeric type code of the row. It is null only for a null characteristic.
        /// </summary>
        private int? GetCharacteristicKind(Characteristic characteristic)
        {
            _logger.Trace("GetCharacteristicKind");

            if (characteristic == null)
                return null;

            // Object maps to 1, Process to 0, and any other type to -1.
            switch (characteristic.CharacteristicType)
            {
                case CharacteristicTypesEnum.Object:
                    return 1;
                case CharacteristicTypesEnum.Process:
                    return 0;
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Exports the class's OldTelvatecId. It is null when the characteristic or its class is
        /// missing.
        /// </summary>
        private int? GetCharacteristicClassId(Characteristic characteristic)
        {
            _logger.Trace("GetCharacteristicClassId");

            if (characteristic == null)
                return null;

            return characteristic.Class?.OldTelvatecId;
        }

        /// <summary>
        /// Returns the characteristic's Guid as text, or an empty string for a null characteristic.
        /// </summary>
        private string GetCharacteristicId(Characteristic characteristic)
        {
            _logger.Trace("GetCharacteristicId");

            return characteristic?.Id.ToString() ?? string.Empty;
        }

        private int? GetCharacteristicTypeId(Characteristic characteristic)
        {
            _logger.Trace("GetCharacteristicTypeId");

            // Returns null without a named special category, 0 for "CommonCharacteristic", and 1
            // for any other category.
            if (string.IsNullOrWhiteSpace(characteristic?.SpecialCategory?.FriendlyName))
                return null;

            // String.Equals here is ordinal and case-sensitive, so any other spelling or casing of
            // the name yields 1.
            if (characteristic.SpecialCategory.FriendlyName.Equals("CommonCharacteristic"))
                return 0;

            return 1;
        }

        /// <summary>
        /// Returns the special category name for the localization culture. It is empty when there
        /// is no category, no localized properties or no entry for that language.
        /// </summary>
        private string GetCharacteristicTypeText(Characteristic characteristic)
        {
            _logger.Trace("GetCharacteristicTypeText");
            if (characteristic?.SpecialCategory != null)
            {
                if (characteristic?.SpecialCategory?.LocalizedProperties != null)
                {
                    // The language comes from the current localization culture, not from the
                    // languageCode passed to the export.
                    var languageName = _localization.CurrentCulture.TwoLetterISOLanguageName;

                    var specialCategory = characteristic.SpecialCategory;

                    // The stored language code must equal the two-letter name exactly, for example
                    // "en"; the match is case-sensitive.
                    var names = from localizedProperty in specialCategory.LocalizedProperties
                                where localizedProperty != null &&
                                localizedProperty.LanguageCode != null &&
                                localizedProperty.LanguageCode.Equals(languageName)
                                select localizedProperty.Name;

                    var result = names.FirstOrDefault();
                    if (result != null)
                        return result;
                    return string.Empty;
                }

            }

            return string.Empty;
        }

        /// <summary>
        /// Looks up the stamp's id in the quadrant lookup. It returns an empty string when the
        /// stamp or the lookup is null.
        /// </summary>
        private string GetCoordinates(Stamp stamp, IReadOnlyDictionary<Guid, Coordinate> coordinates)
        {
            _logger.Trace("GetCoordinates");

            if (stamp != null && coordinates != null)
            {
                // A stamp without a quadrant entry gets an empty drawing quadrant.
                if (!coordinates.TryGetValue(stamp.Id, out Coordinate outCoordinate))
                    return string.Empty;

                // The quadrant text is the row joined directly with the column.
                return outCoordinate.Row + outCoordinate.Column;
            }

            return string.Empty;
        }

        /// <summary>
        /// Shared by the four position getters. It returns Item1 of the entry for the stamp's
        /// handle, or null when there is no such entry.
        /// </summary>
        private CadStamp GetCadStamp(Stamp stamp, IReadOnlyDictionary<string, Tuple<CadStamp, double>> cadStamps)
        {
            _logger.Trace("GetCadStamp");

            if (stamp == null)
                return null;

            if (cadStamps == null)
                return null;


            // Only the first referenced CAD stamp of a stamp is used to find its handle. A stamp
            // without a handle, or with an unknown handle, has no positions.
            string handle = stamp.ReferencedCadStamps?.FirstOrDefault()?.Handle;


            if (string.IsNullOrWhiteSpace(handle))
                return null;

            // Checking ContainsKey first keeps the indexer below from throwing
            // KeyNotFoundException for an unknown handle.
            if (!cadStamps.ContainsKey(handle))
                return null;

            return cadStamps[handle].Item1;
        }

        /// <summary>
        /// Returns Item2 of the handle entry, which GetRadius uses as a multiplier.
        /// </summary>
        private double GetRadiusFactor(Stamp stamp, IReadOnlyDictionary<string, Tuple<CadStamp, double>> cadStamps)
        {
            _logger.Trace("GetCadStamp");

            if (stamp == null)
                return 0.0;

            if (cadStamps == null)
                return 0.0;

            // This is the same handle lookup as GetCadStamp. A missing stamp yields factor 0.0
            // instead of null.
            string handle = stamp.ReferencedCadStamps?.FirstOrDefault()?.Handle;


            if (string.IsNullOrWhiteSpace(handle))
                return 0.0;

            if (!cadStamps.ContainsKey(handle))
                return 0.0;

            return cadStamps[handle].Item2;
        }

        /// <summary>
        /// Joins the tags' names for languageCode with ", ". For example, two tags named "A" and
        /// "B" give "A, B". The result is empty when there are no tags.
        /// </summary>
        private string GetTagName(Characteristic characteristic, string languageCode)
        {
            _logger.Trace("GetTagName");

            if (characteristic?.TaggedCharacteristics == null)
                return string.Empty;

            // Tags whose localized name is null or empty are dropped before joining, so no empty
            // entries appear between the commas.
            var names = characteristic.TaggedCharacteristics.Select(x => x.CharacteristicTag?.GetLocalizedProperties(languageCode)?.Name ?? string.Empty).Where(x => !string.IsNullOrEmpty(x)).ToArray();

            return string.Join(", ", names);
        }

        /// <summary>
        /// Returns the class name for languageCode, or an empty string when the class or its
        /// localization is missing.
        /// </summary>
        private string GetClassName(Characteristic characteristic, string languageCode)
        {
            _logger.Trace("GetClassName");

            if (characteristic?.Class == null)
                return string.Empty;

            var result = characteristic.Class.GetLocalizedProperties(languageCode);
            var name = result != null ? result.Name : string.Empty;

            return name;
        }

        /// <summary>
        /// Returns SpecialCategoryId as text. It returns an empty string for a null characteristic
        /// or when the id equals Guid.Empty.
        /// </summary>
        private string GetSpecialCategoryId(Characteristic characteristic)
        {
            _logger.Trace("GetSpecialCategoryId");

            if (characteristic == null)
                return string.Empty;

            if (!characteristic.SpecialCategoryId.Equals(Guid.Empty))
                return characteristic.SpecialCategoryId.ToString();

            return string.Empty;
        }

        /// <summary>
        /// Takes the name for the languageCode passed in, unlike GetCharacteristicTypeText, which
        /// uses the localization culture.
        /// </summary>
        private string GetSpecialCategoryName(Characteristic characteristic, string languageCode)
        {
            _logger.Trace("GetSpecialCategoryName");

            if (characteristic?.SpecialCategory == null)
                return string.Empty;

            var result = characteristic.SpecialCategory.GetLocalizedProperties(languageCode);
            var name = result != null ? result.Name : string.Empty;

            return name;
        }

        /// <summary>
        /// Returns the localized comment for languageCode. It is empty for a null characteristic or
        /// when there is no localization.
        /// </summary>
        private string GetComment(Characteristic characteristic, string languageCode)
        {
            _logger.Trace("GetComment");

            if (characteristic == null)
                return string.Empty;

            LocalizedCharacteristic localizedProperties = characteristic.GetLocalizedProperties(languageCode);
            string comment = localizedProperties != null ? localizedProperties.Comment : string.Empty;

            return comment;
        }

        /// <summary>
        /// Applied to the row's Value and to the label before any symbols are removed. Null or
        /// empty input becomes an empty string.
        /// </summary>
        private string ReplaceDiameterChar(string label)
        {
            _logger.Trace("ReplaceDiameterChar");

            if (string.IsNullOrEmpty(label))
                return string.Empty;

            // nonansi
            label = label.Replace("⌀", "Ø");
            // All diameter variants are first folded into "Ø". This way CommonReplacements, which
            // strips "Ø", removes every variant.
            label = label.Replace("∅", "Ø");

            return label;
        }

        /// <summary>
        /// Deletes a fixed set of symbol characters, including the unified diameter sign, so only
        /// plain text remains. GetLabel calls it only when non-ANSI replacement is requested.
        /// </summary>
        private string CommonReplacements(string input)
        {
            // nonansi
            input = input.Replace("⌀", string.Empty);
            input = input.Replace("⏤", string.Empty);
            input = input.Replace("⏥", string.Empty);
            input = input.Replace("○", string.Empty);
            input = input.Replace("⌭", string.Empty);
            input = input.Replace("⌒", string.Empty);
            input = input.Replace("⌓", string.Empty);
            input = input.Replace("⫽", string.Empty);
            input = input.Replace("⟂", string.Empty);
            input = input.Replace("⦟", string.Empty);
            input = input.Replace("⌖", string.Empty);
            input = input.Replace("⌯", string.Empty);
            input = input.Replace("⭗", string.Empty);
            input = input.Replace("↗", string.Empty);
            input = input.Replace("⌰", string.Empty);
            input = input.Replace("□", string.Empty);
            input = input.Replace("Ø", string.Empty);

            return input;
        }

        /// <summary>
        /// Builds the label with the fill-properties service for the culture of languageCode. It
        /// then unifies the diameter signs, optionally strips symbols, and normalizes whitespace.
        /// </summary>
        private string GetLabel(Characteristic characteristic, string languageCode, bool replaceNonAnsiChars)
        {
            _logger.Trace("GetLabel");

            if (characteristic == null)
                return string.Empty;

            // Constructing CultureInfo throws on an unknown culture name, so languageCode must be
            // a valid culture name.
            var culture = new CultureInfo(languageCode);

            string label = _creatorFillProperties.GetLabel(characteristic, culture);

            label = ReplaceDiameterChar(label);
            // The class and its FriendlyName must be non-null here, because both are dereferenced
            // without a check.
            string className = characteristic.Class.FriendlyName;

            // Ellipsis classes keep their symbols even when non-ANSI characters are to be
            // replaced.
            if (replaceNonAnsiChars && !className.Equals("EllipsisMinor", StringComparison.OrdinalIgnoreCase) &&
                !className.Equals("EllipsisMajor", StringComparison.OrdinalIgnoreCase))
            {
                label = CommonReplacements(label);
            }

            // Removing symbols can leave stray spaces. Trimming and collapsing whitespace turns "
            // 10  mm" into "10 mm".
            label = label.Trim();

            // Every run of whitespace, including tabs and line breaks, becomes a single space.
            label = Regex.Replace(label, @"\s+", " ");

            return label;
        }

        /// <summary>
        /// Asks the CAD commands of each document version for their characteristic quadrants and
        /// merges them into one lookup keyed by characteristic id. It returns null only for a null
        /// plan.
        /// </summary>
        private Dictionary<Guid, Coordinate> GetCharacteristicsCoordinates(InspectionPlanVersion inspectionPlanVersion)
        {
            _logger.Trace("GetCharacteristicsCoordinates");

            if (inspectionPlanVersion == null)
                return null;

            var charCoordinates = new Dictionary<Guid, Coordinate>();
            foreach (var documentVersion in inspectionPlanVersion.DocumentVersions)
            {
                if (documentVersion != null)
                {
                    // The commands are obtained outside the try block, so an exception from Get is
                    // not caught or shown here.
                    ICadCommands cadCommands = _cadCommandsScoper.Get(documentVersion);

                    try
                    {
                        ICollection<CharacteristicQuadrant> characteristicQuadrants = cadCommands.ExportCharacteristicQuadrant();

                        if (characteristicQuadrants != null)
                        {
                            foreach (CharacteristicQuadrant quadrant in characteristicQuadrants)
                            {
                                // Dictionary.Add throws on a duplicate characteristic id. The
                                // catch below then shows the error, and the remaining quadrants of
                                // that document are skipped.
                                if (quadrant != null)
                                    charCoordinates.Add(quadrant.CharacteristicId, quadrant.Coordinates);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure in one document is shown to the user, and the loop carries on
                        // with the other documents.
                        _dialogService.ShowExceptionDialog(ex);
                    }
                }
            }

            // Entries added before an exception in a document remain in the returned lookup.
            return charCoordinates;
        }
        #endregion
    }
}
