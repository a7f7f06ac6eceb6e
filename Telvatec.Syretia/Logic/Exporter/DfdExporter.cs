/*
 * Writes inspection plan characteristics as DFD text files made of K-field lines such as K0100,
 * K1001 and K2001/n. Export copies non-blank header values from the target into instance fields.
 * ExportInternal then loads the plan's document versions, and for each one CreateDfd loads,
 * filters and orders its characteristics, writes the K1xxx header lines and passes them to
 * TransferCharacteristics, which writes the K2xxx lines for each characteristic using stamp
 * positions from GetCadStamps and grid cells from GetQuadrants. ExportInternal prepends the K0100
 * count and writes either one combined file or one file per document, in UTF-8 or code page 1252
 * depending on the DfdFileAdvancedFormat setting. The header fields are instance state that keeps
 * its values between documents and between calls.
 */
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataClasses;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.CrossCutting.DataModel.Enums;
using Telvatec.Syretia.CrossCutting.Settings;
using Telvatec.Syretia.Data.DatabaseContext;
using Telvatec.Syretia.Logic.CadCommands.Contract;
using Telvatec.Syretia.Logic.DataAnalyzer;
using Telvatec.Syretia.Logic.DataClasses;
using Telvatec.Syretia.Logic.Exporter.Contract;
using Telvatec.Syretia.Logic.Exporter.Contract.Enums;
using Telvatec.Syretia.Logic.Exporter.Extensions;
using Telvatec.Syretia.Logic.LicenseChecker.Contract;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Telvatec.Syretia.Logic.Exporter
{
    /// <summary>
    /// Exporter for Dfd class V4 and V5 (see https://www.qdas.de/download/sdfd_5-1_2012-07_en.pdf)
    /// </summary>
    public class DfdExporter : IExporter
    {
        /// <summary>
        /// Collaborators injected through the constructor; every one except _characteristicLogic is
        /// checked for null there.
        /// </summary>
        private readonly ILicenseChecker _licenseChecker;
        private readonly ICadCommandsScoper _cadCommandsScoper;
        private readonly ICharacteristicCreatorFillProperties _characteristicCreatorFillProperties;
        private readonly ILogging _logger;
        private readonly ILocalization _localization;
        private readonly ISpecialCategoryLogic _specialCategoryLogic;
        private readonly ISettingsManager _settingsManager;
        private readonly DatabaseContextProxy _databaseContextProxy;

        /// <summary>
        /// Stored without a null check; only AddSplittedCharacteristics reads it, and that runs
        /// only when MultiCharacteristicSplitt is on.
        /// </summary>
        private readonly ICharacteristicLogic _characteristicLogic;

        /// <summary>
        /// Header values for the K1001 to K1900 lines. Export overwrites a field only with a
        /// non-blank header value, and CreateDfd fills an empty part number or description from the
        /// document's file name, so a value stays for later documents and later Export calls on the
        /// same instance.
        /// </summary>
        private string _partNumber = string.Empty;
        private string _partDescription = string.Empty;
        private string _partAmendmentState = string.Empty;
        private string _drawingNumberText = string.Empty;
        private string _drawingAmendment = string.Empty;
        private string _remark = string.Empty;
        private string _partNumberShort = string.Empty;
        /// <summary>
        /// ID of the current part is identical to the part title until user id defined
        /// If part number not set the file name will taken
        /// </summary>
        private readonly string _partIdent = string.Empty;
        private readonly string _numberIndex = string.Empty;
        private readonly string _drawingIndex = string.Empty;
        private readonly string _workCycle = string.Empty;

        /// <summary>
        /// Dependencies are stored for the lifetime of the exporter; the header fields start empty
        /// and are filled by Export and CreateDfd.
        /// </summary>
        public DfdExporter(
            ILogging logger,
            ICadCommandsScoper cadCommandsScoper,
            ILicenseChecker licenseChecker,
            ICharacteristicCreatorFillProperties characteristicCreatorFillProperties,
            ILocalization localization,
            ISpecialCategoryLogic specialCategoryLogic,
            ICharacteristicLogic characteristicLogic,
            ISettingsManager settingsManager,
            DatabaseContextProxy databaseContextProxy
            )
        {
            // Every dependency but characteristicLogic throws ArgumentNullException when missing,
            // so a badly wired exporter fails at construction rather than partway through writing
            // files.
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _cadCommandsScoper = cadCommandsScoper ?? throw new ArgumentNullException(nameof(cadCommandsScoper));
            _licenseChecker = licenseChecker ?? throw new ArgumentNullException(nameof(licenseChecker));
            _localization = localization ?? throw new ArgumentNullException(nameof(localization));
            _characteristicCreatorFillProperties = characteristicCreatorFillProperties ?? throw new ArgumentNullException(nameof(characteristicCreatorFillProperties));
            _specialCategoryLogic = specialCategoryLogic ?? throw new ArgumentNullException(nameof(specialCategoryLogic));
            _characteristicLogic = characteristicLogic;
            _settingsManager = settingsManager ?? throw new ArgumentNullException(nameof(settingsManager));
            _databaseContextProxy = databaseContextProxy ?? throw new ArgumentNullException(nameof(databaseContextProxy));
        }

        /// <summary>
        /// Exports the specified inspection plan version.
        /// </summary>
        /// <param name="inspectionPlanVersion">The inspection plan version.</param>
        /// <param name="target">The target.</param>
        /// <param name="isCommandLineMode"></param>
        public void Export(InspectionPlanVersion inspectionPlanVersion, TargetParameter target, bool isCommandLineMode = false)
        {
            // The null-conditional keeps the trace call itself from throwing on a null plan.
            _logger.Trace("{0},({1})", nameof(Export), inspectionPlanVersion?.Title);

            // The target must be non-null; its DfdHeader is optional and may be null.
            DfdHeader dfdHeader = target.DfdHeader;

            // Blank or whitespace header values are skipped, leaving what the field already held:
            // the initial empty string, a value from an earlier call, or a file-name default set
            // earlier by CreateDfd.
            if (dfdHeader != null)
            {
                if (!string.IsNullOrWhiteSpace(dfdHeader.DrawingNumberAmendment)) { _drawingAmendment = dfdHeader.DrawingNumberAmendment; };
                if (!string.IsNullOrWhiteSpace(dfdHeader.DrawingNumberText)) { _drawingNumberText = dfdHeader.DrawingNumberText; };
                if (!string.IsNullOrWhiteSpace(dfdHeader.PartAmendmentStatus)) { _partAmendmentState = dfdHeader.PartAmendmentStatus; };
                if (!string.IsNullOrWhiteSpace(dfdHeader.PartDescription)) { _partDescription = dfdHeader.PartDescription; };
                if (!string.IsNullOrWhiteSpace(dfdHeader.PartNumber)) { _partNumber = dfdHeader.PartNumber; };
                if (!string.IsNullOrWhiteSpace(dfdHeader.PartNumberShort)) { _partNumberShort = dfdHeader.PartNumberShort; };
                if (!string.IsNullOrWhiteSpace(dfdHeader.Remark)) { _remark = dfdHeader.Remark; };
            }
            // Only the SingleInspectionPlanVersionCombinedFile hint produces one combined file;
            // every other hint writes one file per document version into a directory.
            ExportInternal(inspectionPlanVersion, target, combinedExport: (target.ExportHint == ExportHints.SingleInspectionPlanVersionCombinedFile));
        }

        /// <summary>
        /// Matches the format name case-insensitively, so both DFD and dfd select this exporter.
        /// </summary>
        public bool CanExport(string format)
            => string.Equals(format, "Dfd", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Gets a value indicating whether this instance can export all inspection plan versions at once.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance can export all inspection plan versions at once; otherwise, <c>false</c>.
        /// </value>
        public bool CanExportAllInspectionPlanVersionsAtOnce => false;


        #region Methods

        /// <summary>
        /// targetParameter.Path is the output file in combined mode and the output directory
        /// otherwise.
        /// </summary>
        private void ExportInternal(InspectionPlanVersion inspectionPlanVersion, TargetParameter targetParameter, bool combinedExport)
        {
            _logger.Trace("{0}", nameof(ExportInternal));
            var languageCode = targetParameter.LanguageCode;
            var fileName = targetParameter.Path;

            // With no document versions on the plan nothing is written, not even an empty file.
            if (inspectionPlanVersion.DocumentVersions.Any())
            {
                // The document versions are reloaded untracked from the database by plan Id; the
                // plan's own collection only decides whether to run.
                List<DocumentVersion> dvs = _databaseContextProxy.ExecuteDbFunc(context =>
                    context.DocumentVersions
                        .AsNoTracking()
                        .Where(dv => dv.InspectionPlanVersionId == inspectionPlanVersion.Id)
                        .ToList());

                // Ordering by Title with NaturalOrderComparer fixes the order of documents in the
                // output and, in combined mode, the running characteristic numbers.
                dvs = dvs.OrderBy(f => f.Title, NaturalOrderComparer.Instance)
                    .ToList();

                if (combinedExport)
                {
                    // charNum counts characteristics written so far, and passing charNum + 1 lets
                    // each document continue the numbering. Example: documents with 3 and 2
                    // characteristics get suffixes /1 to /3 and /4 to /5, and the file starts with
                    // K0100 5.
                    int charNum = 0;
                    StringBuilder sbTotal = new StringBuilder();
                    foreach (DocumentVersion dv in dvs.WhereNotNull())
                    {
                        var (sb, charCount) = CreateDfd(inspectionPlanVersion, dv, languageCode, targetParameter.Filter, charNum + 1);
                        sbTotal.Append(sb);
                        charNum += charCount;
                    }
                    // The count line is inserted at the front once all documents are built,
                    // because the total is known only then.
                    sbTotal.Insert(0, "K0100 " + charNum + Environment.NewLine);
                    // Encoding.UTF8 makes File.WriteAllText write a byte order mark before the
                    // text.
                    Encoding encoding = Encoding.UTF8;
                    // In the non-advanced format the symbols are first rewritten by ReplaceSymbols
                    // and the text is encoded as code page 1252; the replacement fallback with an
                    // empty string drops any character the code page cannot hold instead of
                    // throwing.
                    if (!(bool)_settingsManager.Settings.DfdFileAdvancedFormat)
                    {
                        DfdExtensions.ReplaceSymbols(sbTotal);
                        encoding = Encoding.GetEncoding(1252, new EncoderReplacementFallback(string.Empty), new DecoderExceptionFallback());
                    }
                    string content = sbTotal.ToString();
                    File.WriteAllText(fileName, content, encoding);
                }
                else
                {
                    // Each document gets its own file with its own count, and its characteristics
                    // are numbered from 1.
                    foreach (DocumentVersion dv in dvs.WhereNotNull())
                    {
                        var (sb, charCount) = CreateDfd(inspectionPlanVersion, dv, languageCode, targetParameter.Filter);
                        // Here K0100 holds only this document's characteristic count.
                        sb.Insert(0, "K0100 " + charCount + Environment.NewLine);
                        // Creates the output directory when needed; an existing directory is left
                        // as it is.
                        Directory.CreateDirectory(fileName);
                        Encoding encoding = Encoding.UTF8;
                        // Same encoding choice as in the combined branch.
                        if (!(bool)_settingsManager.Settings.DfdFileAdvancedFormat)
                        {
                            DfdExtensions.ReplaceSymbols(sb);
                            encoding = Encoding.GetEncoding(1252, new EncoderReplacementFallback(string.Empty), new DecoderExceptionFallback());
                        }
                        var content = sb.ToString();
                        // The file name is the original file name without its extension, plus the
                        // DfdFileExtension setting or dfd when that is unset. Example: Part.dwg
                        // with no setting becomes Part.dfd inside the target directory.
                        var filename = Path.GetFileNameWithoutExtension(dv.OriginalFileName);
                        string extension = _settingsManager.Settings.DfdFileExtension?.Value ?? "dfd";
                        File.WriteAllText(Path.Combine(fileName, filename + "." + extension), content, encoding);
                    }
                }
            }
        }

        /// <summary>
        /// Dfds the export.
        /// </summary>
        /// <param name="inspectionPlanVersion">The inspection plan version.</param>
        /// <param name="documentVersion">The document version.</param>
        /// <param name="languageCode">The language code.</param>
        /// <param name="filter">The filter.</param>
        /// <param name="startCharNum"></param>
        /// <returns></returns>
        private (StringBuilder, int) CreateDfd(InspectionPlanVersion inspectionPlanVersion, DocumentVersion documentVersion, string languageCode, ExportFilterNode filter, int startCharNum = 1)
        {
            // Returns the text without its K0100 line together with the number of characteristics
            // written, which the caller uses for K0100 and for continuing the numbering.
            _logger.Trace("{0} LanguageCode:{1}", nameof(CreateDfd), languageCode);

            // All characteristics with their stamps, class, tags, special category and CAD
            // references are loaded untracked, and the document filter runs in memory after
            // ToList: a characteristic is kept when it is not deleted and has a non-deleted CAD
            // reference to this document version, then ordered by CharacteristicNumber.
            var charList = _databaseContextProxy.ExecuteDbFunc(context =>
            {
                var characteristics = context.Characteristics
                    .AsNoTracking()
                    .Include(c => c.Stamps)
                    .ThenInclude(s => s.ReferencedCadStamps)
                    .Include(c => c.Stamps)
                    .ThenInclude(s => s.StampTemplate)
                    .Include(c => c.LocalizedProperties)
                    .Include(c => c.Class)
                    .ThenInclude(cls => cls.LocalizedProperties)
                    .Include(c => c.TaggedCharacteristics)
                    .ThenInclude(t => t.CharacteristicTag)
                    .ThenInclude(c => c.LocalizedProperties)
                    .Include(c => c.SpecialCategory)
                    .Include(c => c.ReferencedCadCharacteristics)
                    .ThenInclude(r => r.Version)
                    .ToList()
                    .Where(c
                        => !c.Deleted
                        && c.ReferencedCadCharacteristics.Any(
                            r => r.VersionId == documentVersion.Id
                                 && r.Deleted == false))
                    .OrderBy(characteristic => characteristic.CharacteristicNumber)
                    .ToList();

                // The export filter applies only when it is present and flagged for export.
                if (filter != null && filter.UseForExport)
                {
                    characteristics = characteristics.Where(filter.MatchFilter).ToList();
                }

                // Demo licences keep the first five remaining characteristics by
                // CharacteristicNumber; the cap runs before splitting, so splitting can still add
                // entries.
                if (_licenseChecker.IsDemo)
                {
                    characteristics = characteristics.Take(5).ToList();
                }

                // With MultiCharacteristicSplitt on, each characteristic with Count above 1 is
                // replaced in the list by one copy per instance.
                if ((bool)_settingsManager.Settings.MultiCharacteristicSplitt)
                {
                    AddSplittedCharacteristics(characteristics);
                }

                // The final order is by SortNumberForJsonExport, then StampNumberFullForSorting;
                // this also places the split copies, which were appended at the end of the list.
                return characteristics
                    .OrderBy(c => c.SortNumberForJsonExport)
                    .ThenBy(x => x.StampNumberFullForSorting)
                    .ToList();
            });

            var stringBuilder = new StringBuilder();

            // An empty part number falls back to the document's file name without extension; the
            // field keeps that value, so later documents reuse it.
            if (string.IsNullOrEmpty(_partNumber))
            {
                _partNumber = Path.GetFileNameWithoutExtension(documentVersion.OriginalFileName);
            }

            // Each header value is cut by LimitLength: 30 characters for K1001 and K1041, 80 for
            // K1002, 20 for K1004 and K1042, 255 for K1900.
            stringBuilder.AppendLine("K1001 " + DfdExtensions.LimitLength(_partNumber, 30));
            // The description falls back to the file name the same way as the part number.
            if (string.IsNullOrEmpty(_partDescription))
            {
                _partDescription = Path.GetFileNameWithoutExtension(documentVersion.OriginalFileName);
            }
            stringBuilder.AppendLine("K1002 " + DfdExtensions.LimitLength(_partDescription, 80));

            stringBuilder.AppendLine("K1004 " + DfdExtensions.LimitLength(_partAmendmentState, 20));
            stringBuilder.AppendLine("K1041 " + DfdExtensions.LimitLength(_drawingNumberText, 30));
            stringBuilder.AppendLine("K1042 " + DfdExtensions.LimitLength(_drawingAmendment, 20));

            stringBuilder.AppendLine("K1900 " + DfdExtensions.LimitLength(_remark, 255));


            // All ReferencedCadStamps are loaded untracked; GetCadStamps filters them per document
            // version.
            var referencedCadStamps = _databaseContextProxy.ExecuteDbFunc(context =>
                context.ReferencedCadStamps
                    .AsNoTracking()
                    .ToList());

            // Maps a CAD stamp handle to its CadStamp and radius scale factor, built for every
            // document version of the plan, not only this one.
            Dictionary<string, Tuple<CadStamp, double>> cadStamps =
                GetCadStamps(inspectionPlanVersion, referencedCadStamps);

            // Grid cells for K2507 and K2508, keyed by Guid.
            var quadrants = GetQuadrants(inspectionPlanVersion, referencedCadStamps);

            TransferCharacteristics(inspectionPlanVersion, documentVersion, charList, stringBuilder, languageCode, cadStamps, quadrants, startCharNum);


            // charList.Count includes split copies and matches the number of characteristic blocks
            // written.
            return (stringBuilder, charList.Count);
        }

        /// <summary>
        /// For all characteristic blocks with count > 1
        /// remove them and create one new characteristic for every instance
        /// e.g.
        /// Characteristics.Add(a)
        /// Run(AddSplittedCharacteristics)
        /// -> Characteristics.Contains(a) == false
        /// -> #Characteristics = Count
        /// </summary>
        /// <param name="queryList"></param>
        private void AddSplittedCharacteristics(ICollection<Characteristic> queryList)
        {
            // Each characteristic with Count above 1 is replaced by Count shallow copies whose
            // Postfix and Index get a .n ending that is not already in use.
            _logger.Trace(nameof(AddSplittedCharacteristics));
            // A null list is left unchanged.
            if (queryList == null)
            {
                return;
            }
            List<Characteristic> multipleCharacteristics = new List<Characteristic>();
            List<Characteristic> newCharacteristics = new List<Characteristic>();
            foreach (var characteristic in queryList)
            {
                // clone multiple characteristic
                // count times and modify index postfix
                // remove original characteristic because of the missing printer filename property
                if (characteristic != null && characteristic.Count > 1)
                {
                    // Originals are collected here and removed after the loop, because removing
                    // from queryList while enumerating it would throw.
                    multipleCharacteristics.Add(characteristic);
                    string postfixes = string.Empty;
                    int index = 1;
                    for (int i = 1; i <= characteristic.Count; i++)
                    {
                        if (!string.IsNullOrWhiteSpace(postfixes))
                        {
                            postfixes += "\r\n";
                        }
                        // The candidate is the original Prefix, the CharacteristicNumber (1 when
                        // null) and the original Postfix plus .index; a null Postfix concatenates
                        // as empty, giving .1 style postfixes.
                        var sameNumbers = new UsedNumberEntry(characteristic.Prefix, characteristic.CharacteristicNumber ?? 1, characteristic.Postfix + $".{index}");
                        // index skips every postfix already in use and keeps climbing across
                        // copies. Example: Postfix A, Count 3, with A.2 already used gives A.1,
                        // A.3 and A.4.
                        while (_characteristicLogic.UsedNumberExists(sameNumbers, false))
                        {
                            index++;
                            sameNumbers.uniqueNumber.Postfix = characteristic.Postfix + $".{index}";
                        }

                        Characteristic newCharacteristic = characteristic.ShallowCopy();
                        // The copy's Postfix gets the same .index ending that was checked, and
                        // Index mirrors the new Postfix.
                        newCharacteristic.Postfix += $".{index}";
                        newCharacteristic.Index = newCharacteristic.Postfix;
                        newCharacteristics.Add(newCharacteristic);
                        index++;
                    }
                }
            }
            // Removal happens only after all copies are built, so every original is still seen by
            // the loop above.
            foreach (var character in multipleCharacteristics)
            {
                if (character != null)
                {
                    queryList.Remove(character);
                }
            }

            // Copies are appended after all removals, so the list ends with them until CreateDfd
            // sorts it.
            foreach (var character in newCharacteristics)
            {
                if (character != null)
                {
                    queryList.Add(character);
                }
            }
        }

        /// <summary>
        /// Transfers the characteristics.
        /// </summary>
        /// <param name="planVersion">Inspection plan version.</param>
        /// <param name="documentVersion">Plan document version.</param>
        /// <param name="characteristics">The characteristics.</param>
        /// <param name="stringBuilder">The string writer.</param>
        /// <param name="languageCode">Language code.</param>
        /// <param name="cadStamps">Dictionary of CadStamps sorted by Handle.</param>
        /// <param name="startCharNum"></param>
        private void TransferCharacteristics(
            InspectionPlanVersion planVersion,
            DocumentVersion documentVersion,
            IEnumerable<Characteristic> characteristics,
            StringBuilder stringBuilder,
            string languageCode,
            IReadOnlyDictionary<string, Tuple<CadStamp, double>> cadStamps,
            Dictionary<Guid, Coordinate> quadrants,
            int startCharNum = 1
            )
        {
            // cdCounter counts written characteristics, and the suffix shifts it by startCharNum.
            // Example: startCharNum 4 and the second characteristic give /5, producing lines such
            // as K2001/5 followed by a space and the value.
            int cdCounter = 0;
            foreach (Characteristic characteristic in characteristics.WhereNotNull())
            {
                // For attributive characteristics K2101 to K2113 are written with empty values.
                var attribute = characteristic.IsAttributiveType;
                cdCounter++;

                string suffix = $"/{cdCounter + startCharNum - 1} ";

                // Merkmalsart
                string type = characteristic.CharacteristicType.ToString();
                // The characteristic type's enum name is parsed case-insensitively into
                // DfdCharacteristicTypeEnum and written as its number in K2004; a name with no
                // matching member makes Enum.Parse throw ArgumentException.
                int kevnumber = (int)Enum.Parse(typeof(DfdCharacteristicTypeEnum), type, true);

                var catNumber = DfdExtensions.LimitLength(characteristic.StampNumberFull(_settingsManager.Settings.MinimumStampNumberDigits.Value) ?? "", 20);
                stringBuilder.AppendLine("K2001" + suffix + catNumber);
                // label kann bei Texten auch anders formatiert werden
                var catLabel = DfdExtensions.LimitLength(DfdExtensions.RemoveLineBreaks(GetLabel(characteristic, languageCode)), 80);
                // The label comes from GetLabel for languageCode, with line breaks removed and cut
                // to 80 characters.
                stringBuilder.AppendLine("K2002" + suffix + catLabel);
                // K2003, the stamp text cut to 20 characters, is written only when the
                // characteristic has a stamp.
                if (characteristic.Stamps.FirstOrDefault() != null)
                {
                    var catSIndexLabel = DfdExtensions.LimitLength(DfdExtensions.RemoveLineBreaks(characteristic.Text), 20);
                    stringBuilder.AppendLine("K2003" + suffix + catSIndexLabel);
                }
                var catKevClassNum = DfdExtensions.LimitLength(kevnumber.ToString(), 5);
                stringBuilder.AppendLine("K2004" + suffix + catKevClassNum);

                // K2005 is the one-digit category from GetQdasClass; K2009 is the class's own
                // QdasClass value cut to 5 characters.
                var catQdas = DfdExtensions.LimitLength(GetQdasClass(characteristic).ToString(), 1);
                stringBuilder.AppendLine("K2005" + suffix + catQdas);

                var qdasClass = DfdExtensions.LimitLength(characteristic.Class.QdasClass.ToString(), 5);
                stringBuilder.AppendLine("K2009" + suffix + qdasClass);

                // K2022, the number of decimal places, is written only for Nominal classes.
                // Example: nominal value 12.345 gives 3.
                if (characteristic.Class.CharacteristicType == CharacteristicTypesEnum.Nominal)
                {
                    int places = CalculateHighestPositions(characteristic);
                    stringBuilder.AppendLine($"K2022{suffix}{places}");
                }

                // K2091 is a 20-character reference built from the first and last groups of the
                // compare source Guid by GenerateIndexFromId.
                var catReferenz = DfdExtensions.LimitLength(GenerateIndexFromId(characteristic.GetValidOrDefaultCompareSourceId().Value), 20);
                stringBuilder.AppendLine("K2091" + suffix + catReferenz);

                // Merkmalswert immer mit angeben
                var catMerkmalswert = ProcessValue(characteristic.NominalValue, attribute);
                // K2101 is always written, empty only for attributive characteristics.
                stringBuilder.AppendLine("K2101" + suffix + catMerkmalswert);
                // K2110 and K2111 are the nominal value plus the lower and the upper tolerance;
                // each is empty for attributive characteristics or when both the nominal value and
                // that tolerance are blank, so a tolerance without a nominal value is still
                // written on its own.
                bool suppressValue = attribute || (string.IsNullOrWhiteSpace(characteristic.LowerTolerance) && string.IsNullOrWhiteSpace(characteristic.NominalValue));
                var catOberesMass = ProcessValuesAndAdd(characteristic.NominalValue, characteristic.LowerTolerance, suppressValue);
                stringBuilder.AppendLine("K2110" + suffix + catOberesMass);
                suppressValue = attribute || (string.IsNullOrWhiteSpace(characteristic.UpperTolerance) && string.IsNullOrWhiteSpace(characteristic.NominalValue));
                var catUntersMass = ProcessValuesAndAdd(characteristic.NominalValue, characteristic.UpperTolerance, suppressValue);
                stringBuilder.AppendLine("K2111" + suffix + catUntersMass);
                // K2112 and K2113 carry the converted upper and lower tolerance alone and are
                // empty when that tolerance is blank.
                suppressValue = attribute || string.IsNullOrWhiteSpace(characteristic.UpperTolerance);
                var catMaximales = ProcessValue(characteristic.UpperTolerance, suppressValue);
                stringBuilder.AppendLine("K2112" + suffix + catMaximales);
                suppressValue = attribute || string.IsNullOrWhiteSpace(characteristic.LowerTolerance);
                var catMinimales = ProcessValue(characteristic.LowerTolerance, suppressValue);
                stringBuilder.AppendLine("K2113" + suffix + catMinimales);

                // Limit types are written as integers for Nominal classes only. For Bore and Shaft
                // the lower limit is Missing when no lower tolerance is set, Symmetric when it is
                // nonzero and Unsymmetric when it is zero; other groups always use Unsymmetric.
                // The upper limit is Unsymmetric when set and Missing otherwise.
                if (characteristic.Class.CharacteristicType == CharacteristicTypesEnum.Nominal)
                {
                    DfdLimittypeEnum lowerLimit = DfdLimittypeEnum.Missing;
                    DfdLimittypeEnum upperLimit = DfdLimittypeEnum.Missing;

                    if (characteristic.Class.ClassGroup == ClassGroup.Bore || characteristic.Class.ClassGroup == ClassGroup.Shaft)
                    {
                        if (characteristic.LowerTolerance != null)
                        {
                            lowerLimit = characteristic.LowerToleranceAsDecimal != 0 ? DfdLimittypeEnum.Symmetric : DfdLimittypeEnum.Unsymmetric;
                        }
                    }
                    else
                    {
                        // Nominal dimension: is unsymmetric
                        lowerLimit = DfdLimittypeEnum.Unsymmetric;
                    }

                    if (characteristic.UpperTolerance != null)
                    {
                        upperLimit = DfdLimittypeEnum.Unsymmetric;
                    }

                    stringBuilder.AppendLine($"K2120{suffix}{(int)lowerLimit}");
                    stringBuilder.AppendLine($"K2121{suffix}{(int)upperLimit}");
                }

                // K2243 carries the document's original file name without a length limit.
                stringBuilder.AppendLine("K2243" + suffix + documentVersion.OriginalFileName);

                // K2507 Quadrantenangabe
                var stamp = characteristic.Stamps.FirstOrDefault();
                // The quadrant is looked up by the Id of the first stamp; with no match neither
                // K2507 nor K2508 is written.
                if (stamp != null && quadrants != null && quadrants.TryGetValue(stamp.Id, out Coordinate coordinate))
                {
                    stringBuilder.AppendLine($"K2507{suffix}{coordinate.Row}");
                    stringBuilder.AppendLine($"K2508{suffix}{coordinate.Column}");
                }

                // Each K28x0, K28x1 and K28x2 group carries a localized label, the type marker A
                // and a value; this group holds the stamp Id and is written only when there is a
                // stamp.
                if (stamp != null)
                {
                    var catGraphicsProperty = DfdExtensions.LimitLength(_localization.GetLocalizedStringFromResource("UIResources", "StampId"), 50);
                    stringBuilder.AppendLine("K2800" + suffix + catGraphicsProperty);
                    stringBuilder.AppendLine("K2801" + suffix + "A");
                    var catGraphics = stamp.Id.ToString();
                    stringBuilder.AppendLine("K2802" + suffix + catGraphics);
                }

                var catFilepathInfoLabel = DfdExtensions.LimitLength(_localization.GetLocalizedStringFromResource("UIResources", "Drawingpath"), 50);
                stringBuilder.AppendLine("K2810" + suffix + catFilepathInfoLabel);
                stringBuilder.AppendLine("K2811" + suffix + "A");
                // Empty when there is no stamp, so K2812 is then written without a value.
                var effectivFilename = GetEffectiveFilename(stamp, planVersion);
                stringBuilder.AppendLine("K2812" + suffix + effectivFilename);

                // CharacteristicId
                var catCharacteristicIdInfoLabel =
                    DfdExtensions.LimitLength(
                        _localization.GetLocalizedStringFromResource("UIResources", "CharacteristicId"),
                        50);
                stringBuilder.AppendLine("K2820" + suffix + catCharacteristicIdInfoLabel);
                stringBuilder.AppendLine("K2821" + suffix + "A");
                // K2822 carries the characteristic Id.
                var catCidInfo = DfdExtensions.LimitLength(characteristic.Id.ToString(), 255);
                stringBuilder.AppendLine("K2822" + suffix + catCidInfo);

                // CharatceristicsIcpId
                if (characteristic.IcpId.HasValue)
                {
                    // This group is written only when IcpId has a value.
                    var catCicpInfoLabel =
                        DfdExtensions.LimitLength(
                            _localization.GetLocalizedStringFromResource("UIResources", "CharacteristicIcpId"),
                            50);
                    stringBuilder.AppendLine("K2830" + suffix + catCicpInfoLabel);
                    stringBuilder.AppendLine("K2831" + suffix + "A");
                    var catCicpInfo = DfdExtensions.LimitLength(characteristic.IcpId.ToString(), 255);
                    stringBuilder.AppendLine("K2832" + suffix + catCicpInfo);
                }

                // Count
                var catCountInfoLabel =
                    DfdExtensions.LimitLength(
                        _localization.GetLocalizedStringFromResource("CharacteristicDetails", "Count"),
                        50);
                stringBuilder.AppendLine("K2840" + suffix + catCountInfoLabel);
                stringBuilder.AppendLine("K2841" + suffix + "A");
                // A count of 0 or 1 leaves the K2842 value empty.
                var catCount = characteristic.Count > 1 ? DfdExtensions.LimitLength(characteristic.Count.ToString(), 255) : "";
                stringBuilder.AppendLine("K2842" + suffix + catCount);

                // Positions
                if (stamp != null)
                {
                    // Each part is a four-digit zero-padded number, or empty when the stamp has no
                    // CAD match. Example: K2852/1 0120, 0345, 0400, 0390, 0013.
                    var stampPosX = GetPositionX(stamp, cadStamps);
                    var stampPosY = GetPositionY(stamp, cadStamps);
                    var targetX = GetTargetX(stamp, cadStamps);
                    var targetY = GetTargetY(stamp, cadStamps);
                    var radius = GetRadius(stamp, cadStamps);

                    var catPositionInfoLabel =
                        DfdExtensions.LimitLength(
                            _localization.GetLocalizedStringFromResource("CharacteristicDetails", "StampPosTargetRadius"),
                            50);
                    stringBuilder.AppendLine("K2850" + suffix + catPositionInfoLabel);
                    stringBuilder.AppendLine("K2851" + suffix + "A");
                    stringBuilder.AppendLine("K2852" + suffix + stampPosX + ", " + stampPosY + ", " + targetX + ", "
                        + targetY + ", " + radius);
                }

                // ConditionsString
                var catConditionsInfoLabel =
                    DfdExtensions.LimitLength(
                        _localization.GetLocalizedStringFromResource("CharacteristicDetails", "Conditions"),
                        50);
                stringBuilder.AppendLine("K2860" + suffix + catConditionsInfoLabel);
                stringBuilder.AppendLine("K2861" + suffix + "A");
                // A null conditions string leaves the value empty; otherwise non-ANSI characters
                // are removed.
                stringBuilder.AppendLine("K2862" + suffix + (characteristic.ConditionsString != null ? DfdExtensions.RemoveNonAnsi(characteristic.ConditionsString) : null));

                // Tags
                var catCtagInfoLabel =
                    DfdExtensions.LimitLength(
                        _localization.GetLocalizedStringFromResource("CharacteristicDetails", "Tag"),
                        50);
                const string delimiter = ", ";
                // Localized tag names are joined with comma and space; a tag without localized
                // properties gives an empty entry, since string.Join treats null elements as
                // empty.
                var tagNames = characteristic.TaggedCharacteristics?.Select(t => t.CharacteristicTag.GetLocalizedProperties()?.Name);
                var catCtag = string.Join(delimiter, tagNames);
                stringBuilder.AppendLine("K2870" + suffix + catCtagInfoLabel);
                stringBuilder.AppendLine("K2871" + suffix + "A");
                stringBuilder.AppendLine("K2872" + suffix + catCtag);

                // Comment
                var catKommentar =
                    DfdExtensions.LimitLength(
                        GetComment(characteristic, languageCode),
                        255);
                // K2900 is the localized comment for languageCode, cut to 255 characters.
                stringBuilder.AppendLine("K2900" + suffix + catKommentar);

            }
        }

        /// <summary>
        /// Builds the K2812 path from the directory of the last stamp export path, a backslash, the
        /// stamp's export file name and the lowercased extension. Example: last path C:\out\s1.png,
        /// file name S7 and extension PNG give C:\out\S7.png.
        /// </summary>
        private string GetEffectiveFilename(Stamp stamp, InspectionPlanVersion planVersion)
        {
            string imageFile = string.Empty;

            if (stamp != null)
            {
                string path = _settingsManager.LastStampPath.Value;
                string extension = _settingsManager.LastStampExtension.Value;

                // An empty last extension falls back to the Format of the stamp graphics export
                // setting, or to empty.
                if (extension == "")
                {
                    extension = _settingsManager.Settings.GraphicsExportStamps?.Value?.Format ?? "";
                }

                // If Path.GetDirectoryName throws, the exception is swallowed and imageFile stays
                // empty, so only the file name and extension are written.
                try
                {
                    if (!string.IsNullOrWhiteSpace(path))
                    {
                        imageFile =
                                Path.GetDirectoryName(path);
                    }
                }
                catch (Exception)
                {
                    // pfad konnte nicht ermittelt werden
                }

                // GetDirectoryName returns null for a root path, which is treated as no directory.
                if (imageFile == null)
                {
                    imageFile = "";
                }
                var fileName = _settingsManager.GetStampExportFilename(stamp, planVersion);

                // Without a directory the result is just the file name, a point and the extension.
                if (imageFile == "")
                {
                    imageFile = imageFile + fileName + "."
                                + extension.ToLower();
                }
                else
                {
                    imageFile =
                        imageFile
                        + "\\"
                        + fileName
                        + "."
                        + extension.ToLower();
                }
            }
            else
            {
                imageFile = "";
            }

            return imageFile;
        }

        /// <summary>
        /// Returns empty when suppressed; otherwise the value goes through
        /// AngleConverter.ConvertFromAngle with the SignificantDigitsDefault and
        /// SignificantDigitsOne settings, is trimmed and cut to 22 characters.
        /// </summary>
        public string ProcessValue(string value, bool suppressValue)
        {
            if (suppressValue)
            {
                return string.Empty;
            }
            else
            {
                return DfdExtensions.LimitLength(
                    AngleConverter.ConvertFromAngle(value, (int)_settingsManager.Settings.SignificantDigitsDefault.Value, (int)_settingsManager.Settings.SignificantDigitsOne.Value).Trim(),
                    22);
            }

        }

        /// <summary>
        /// Adds two converted values parsed with the invariant culture. If only one parses it is
        /// returned alone, and if neither parses the result is empty. Example: converted values 10
        /// and -0.2 give 9.8.
        /// </summary>
        public string ProcessValuesAndAdd(string value1, string value2, bool suppressValue)
        {
            if (suppressValue)
            {
                return string.Empty;
            }

            string value1String = AngleConverter.ConvertFromAngle(value1, (int)_settingsManager.Settings.SignificantDigitsDefault.Value, (int)_settingsManager.Settings.SignificantDigitsOne.Value);
            string value2String = AngleConverter.ConvertFromAngle(value2, (int)_settingsManager.Settings.SignificantDigitsDefault.Value, (int)_settingsManager.Settings.SignificantDigitsOne.Value);

            decimal value1Decimal;
            // NumberStyles.Any with InvariantCulture allows thousands separators, so a comma is
            // read as a group separator: 1,5 parses as 15.
            bool value1Parse = decimal.TryParse(value1String, NumberStyles.Any, CultureInfo.InvariantCulture, out value1Decimal);

            decimal value2Decimal;
            bool value2Parse = decimal.TryParse(value2String, NumberStyles.Any, CultureInfo.InvariantCulture, out value2Decimal);

            decimal? result;
            if (!value1Parse)
            {
                if (!value2Parse)
                {
                    result = null;
                }
                else
                {
                    result = value2Decimal;
                }
            }
            else
            {
                result = value2Parse ? value1Decimal + value2Decimal : value1Decimal;
            }

            // The decimal sum is formatted invariantly, trimmed and cut to 22 characters; a null
            // result becomes an empty string.
            return (result != null ? DfdExtensions.LimitLength(((decimal)result).ToString(CultureInfo.InvariantCulture).Trim(), 22) : null) ?? "";
        }

        /// <summary>
        /// Destination X of the matched CAD stamp as a four-digit zero-padded string, for example
        /// 37 gives 0037; empty when there is no match or no destination.
        /// </summary>
        private string GetTargetX(Stamp stamp, IReadOnlyDictionary<string, Tuple<CadStamp, double>> cadStamps)
        {
            if (cadStamps == null)
            {
                return string.Empty;
            }
            CadStamp cadStamp = GetCadStamp(stamp, cadStamps);
            if (cadStamp?.Destination == null)
            {
                return string.Empty;
            }
            return cadStamp.Destination.X.ToString("0000");
        }

        /// <summary>
        /// Same as GetTargetX for the destination's Y coordinate.
        /// </summary>
        private string GetTargetY(Stamp stamp, IReadOnlyDictionary<string, Tuple<CadStamp, double>> cadStamps)
        {
            if (cadStamps == null)
            {
                return string.Empty;
            }
            CadStamp cadStamp = GetCadStamp(stamp, cadStamps);
            if (cadStamp?.Destination == null)
            {
                return string.Empty;
            }
            return cadStamp.Destination.Y.ToString("0000");
        }

        /// <summary>
        /// Scales the stamp template's radius by the CAD stamp factor and adds 0.5 before
        /// four-digit formatting. Example: radius 10 and factor 1.26 give 13.1, written 0013.
        /// Without a CAD match the factor is 0; without a template the result is empty.
        /// </summary>
        private string GetRadius(Stamp stamp, IReadOnlyDictionary<string, Tuple<CadStamp, double>> cadStamps)
        {
            _logger.Trace(nameof(GetRadius));
            if (stamp != null && stamp.StampTemplate != null)
            {
                var dfltRadius = stamp.StampTemplate.Radius;
                // calculate scaling settings
                // scale factor
                var radiusFactor = GetRadiusFactor(stamp, cadStamps);

                return ((dfltRadius * radiusFactor) + 0.5).ToString($"0000");
            }
            return string.Empty;
        }

        /// <summary>
        /// Reads Item2 of the entry for the first referenced CAD stamp handle; a null stamp, null
        /// dictionary, blank handle or unknown handle all give 0.0.
        /// </summary>
        private double GetRadiusFactor(Stamp stamp, IReadOnlyDictionary<string, Tuple<CadStamp, double>> cadStamps)
        {
            _logger.Trace(nameof(GetCadStamp));
            if (stamp == null)
            {
                return 0.0;
            }
            if (cadStamps == null)
            {
                return 0.0;
            }
            string cadStampHandle = stamp.ReferencedCadStamps?.FirstOrDefault()?.Handle;
            if (string.IsNullOrWhiteSpace(cadStampHandle))
            {
                return 0.0;
            }
            if (!cadStamps.ContainsKey(cadStampHandle))
            {
                return 0.0;
            }
            return cadStamps[cadStampHandle].Item2;
        }

        /// <summary>
        /// Center Y of the matched CAD stamp as a four-digit zero-padded string, or empty when the
        /// stamp, dictionary, match or center is missing.
        /// </summary>
        private string GetPositionY(Stamp stamp, IReadOnlyDictionary<string, Tuple<CadStamp, double>> cadStamps)
        {
            if (stamp == null)
            {
                return string.Empty;
            }
            if (cadStamps == null)
            {
                return string.Empty;
            }
            CadStamp cadStamp = GetCadStamp(stamp, cadStamps);
            if (cadStamp?.Center == null)
            {
                return string.Empty;
            }
            return cadStamp.Center.Y.ToString("0000");
        }

        /// <summary>
        /// Same as GetPositionY for the center's X coordinate.
        /// </summary>
        private string GetPositionX(Stamp stamp, IReadOnlyDictionary<string, Tuple<CadStamp, double>> cadStamps)
        {
            if (stamp == null)
            {
                return string.Empty;
            }
            if (cadStamps == null)
            {
                return string.Empty;
            }
            CadStamp cadStamp = GetCadStamp(stamp, cadStamps);
            if (cadStamp?.Center == null)
            {
                return string.Empty;
            }
            return cadStamp.Center.X.ToString("0000");
        }

        /// <summary>
        /// Only the first referenced CAD stamp of the stamp is considered; its handle is the
        /// dictionary key, and any miss returns null.
        /// </summary>
        private CadStamp GetCadStamp(Stamp stamp, IReadOnlyDictionary<string, Tuple<CadStamp, double>> cadStamps)
        {
            _logger.Trace(nameof(GetCadStamp));
            if (cadStamps == null)
            {
                return null;
            }
            string cadStampHandle = stamp?.ReferencedCadStamps?.FirstOrDefault()?.Handle;
            if (string.IsNullOrWhiteSpace(cadStampHandle))
            {
                return null;
            }
            if (!cadStamps.ContainsKey(cadStampHandle))
            {
                return null;
            }
            return cadStamps[cadStampHandle].Item1;
        }

        /// <summary>
        /// Returns null for a null plan, which the getters above treat as no match. Entries from
        /// all document versions go into one dictionary keyed by handle.
        /// </summary>
        private Dictionary<string, Tuple<CadStamp, double>> GetCadStamps(InspectionPlanVersion planVersion, IList<ReferencedCadStamp> completeReferencedCadStamps)
        {
            if (planVersion == null)
            {
                return null;
            }
            Dictionary<string, Tuple<CadStamp, double>> cadStamps = new Dictionary<string, Tuple<CadStamp, double>>();
            foreach (var documentVersion in planVersion.DocumentVersions)
            {
                if (documentVersion != null)
                {
                    var referencedCadStamps = completeReferencedCadStamps
                        .Where(crcs => crcs.VersionId == documentVersion.Id);
                    // Drawing export width and height stay 0 when no image options are configured,
                    // and are passed on to PopulateCadStampDictionary.
                    var graphicOptions = _settingsManager.Settings.GraphicsExportDrawing;
                    uint width = 0;
                    uint height = 0;
                    if (graphicOptions.Value?.ImageOptions != null)
                    {
                        width = graphicOptions.Value.ImageOptions.Width;
                        height = graphicOptions.Value.ImageOptions.Height;
                    }

                    this.PopulateCadStampDictionary(
                        documentVersion,
                        referencedCadStamps,
                        _cadCommandsScoper,
                        cadStamps,
                        width,
                        height
                        );
                }
            }
            return cadStamps;
        }

        #region Quadrrant

        /// <summary>
        /// Merges each document's ExportCharacteristicQuadrant results from its CAD command scope
        /// into one dictionary keyed by CharacteristicId; Dictionary.Add throws ArgumentException
        /// if the same id appears twice across documents.
        /// </summary>
        private Dictionary<Guid, Coordinate> GetQuadrants(InspectionPlanVersion planVersion, IList<ReferencedCadStamp> completeReferencedCadStamps)
        {
            if (planVersion == null)
            {
                return null;
            }
            Dictionary<Guid, Coordinate> quadrants = new Dictionary<Guid, Coordinate>();
            foreach (var documentVersion in planVersion.DocumentVersions.WhereNotNull())
            {
                var characteristicQuadrants = _cadCommandsScoper.Get(documentVersion).ExportCharacteristicQuadrant();
                if (characteristicQuadrants != null)
                {
                    foreach (var characteristicQuadrant in characteristicQuadrants.WhereNotNull())
                    {
                        quadrants.Add(
                            characteristicQuadrant.CharacteristicId,
                            characteristicQuadrant.Coordinates);
                    }
                }
            }
            return quadrants;
        }

        #endregion Quadrrant

        /// <summary>
        /// Guid.ToString gives 36 characters in 8-4-4-4-12 groups; the first 8 and the last 12 are
        /// joined into 20. Example: 12345678-aaaa-bbbb-cccc-0123456789ab gives
        /// 123456780123456789ab.
        /// </summary>
        private static string GenerateIndexFromId(Guid id)
        {
            string completeId = id.ToString();
            string leftSubstring = completeId.Substring(0, 8);
            string rightSubstring = completeId.Substring(24, 12);

            return leftSubstring + rightSubstring;
        }

        /// <summary>
        /// Uses the nominal value's decimal places when NotNullAny holds for it, otherwise the
        /// larger count of the upper and lower tolerance.
        /// </summary>
        private static int CalculateHighestPositions(Characteristic characteristic)
        {
            if (characteristic == null) { throw new ArgumentNullException(nameof(characteristic)); }
            if (characteristic.NominalValue.NotNullAny())
            {
                return CalculateHighestPosition(characteristic.NominalValue).Length;
            }
            return Math.Max(CalculateHighestPosition(characteristic.UpperTolerance).Length, CalculateHighestPosition(characteristic.LowerTolerance).Length);
        }

        /// <summary>
        /// Returns the text after the last point, or after the last comma when there is no point,
        /// so its length is the number of decimal places. Examples: 12.345 gives 345, 0,5 gives 5
        /// and 10 gives empty.
        /// </summary>
        private static string CalculateHighestPosition(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                value = string.Empty;
            }
            if (value.Contains('.'))
            {
                return value.Split('.').Last();
            }
            if (value.Contains(','))
            {
                return value.Split(',').Last();
            }
            return string.Empty;
        }

        /// <summary>
        /// Gets the QDAS class.
        /// </summary>
        /// <param name="characteristic">The characteristic.</param>
        /// <returns></returns>
        private int GetQdasClass(Characteristic characteristic)
        {
            // Null characteristics, empty Ids, missing categories and unlisted friendly names all
            // map to Dimension; matching is on the exact FriendlyName string.
            if (characteristic == null)
            {
                return (int)DfdSpecialCharacteristicEnum.Dimension;
            }
            if (characteristic.Id.Equals(Guid.Empty))
            {

                return (int)DfdSpecialCharacteristicEnum.Dimension;
            }
            var category = this._specialCategoryLogic.Get(characteristic.SpecialCategoryId);
            if (category == null)
            {
                return (int)DfdSpecialCharacteristicEnum.Dimension;
            }

            switch (category.FriendlyName)
            {
                case "CommonCharacteristic":
                    return (int)DfdSpecialCharacteristicEnum.Common;
                case "ControlDimension":
                    return (int)DfdSpecialCharacteristicEnum.ControlDimension;
                case "AuxiliaryDimension":
                case "RoughDimension":
                case "TheoreticalDimension":
                    return (int)DfdSpecialCharacteristicEnum.Dimension;
                case "SpecialCharacteristic":
                    return (int)DfdSpecialCharacteristicEnum.Special;
                default:
                    return (int)DfdSpecialCharacteristicEnum.Dimension;
            }

        }

        /// <summary>
        /// Gets the label.
        /// </summary>
        /// <param name="characteristic">The characteristic.</param>
        /// <param name="languageCode">The language code.</param>
        /// <returns>The label.</returns>
        private string GetLabel(Characteristic characteristic, string languageCode)
        {
            // new CultureInfo throws for a null or unknown languageCode, so the code must be a
            // valid culture name.
            if (characteristic == null)
            {
                return string.Empty;
            }
            var cultureInfo = new CultureInfo(languageCode);
            return _characteristicCreatorFillProperties.GetLabel(
                characteristic,
                cultureInfo
                );
        }

        /// <summary>
        /// Gets the comment.
        /// </summary>
        /// <param name="characteristic">The characteristic.</param>
        /// <param name="languageCode">The language code.</param>
        /// <returns>The comment.</returns>
        private static string GetComment(Characteristic characteristic, string languageCode)
        {
            // Empty when the characteristic has no localized properties; otherwise the Comment
            // from GetLocalizedProperties for languageCode.
            if (characteristic == null)
            {
                return string.Empty;
            }
            return characteristic.LocalizedProperties.IsNullOrEmpty() ? string.Empty :
                characteristic.GetLocalizedProperties(languageCode).Comment;
        }

        #endregion
    }
}
