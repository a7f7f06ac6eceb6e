/*
 * Imports an ICP inspection-plan file into an inspection plan by reading it through IcpFile,
 * attaching its referenced drawing as a new DocumentVersion, and turning each ICP characteristic
 * into a stored Characteristic with matching CAD characteristic and stamp objects. AddIcp checks
 * the arguments, finds the drawing (asking the user when it is missing) and derives a stamp
 * position offset from the drawing size. InsertCharacteristics then loads the characteristic
 * classes and CAD commands and hands off to GenerateCharacteristic. GenerateCharacteristic
 * numbers, types, categorises and classifies each characteristic, creates its CAD objects through
 * CreateStamp and UpdateGuids, and publishes one event for the whole batch. Initialize must run
 * before AddIcp, because it builds the shared _icpFile reader from the injected Logger.
 */
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataClasses;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.CrossCutting.Settings;
using Telvatec.Syretia.Cad.Contract;
using Telvatec.Syretia.Data.IcpDataConverter.Contract;
using Telvatec.Syretia.Data.IcpDataConverter.Contract.DataClasses;
using Telvatec.Syretia.Logic;
using Telvatec.Syretia.Logic.CadCommands.Contract;
using Telvatec.Syretia.Logic.DataAnalyzer;
using static Telvatec.Syretia.Logic.MultiLayoutImport;
using Telvatec.Syretia.Logic.ToleranceTableService.Contract;
using Telvatec.Syretia.Ui.Interactivity.Contract;
using Telvatec.Syretia.Ui.ViewModels;
using Ninject;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using File = System.IO.File;

namespace Telvatec.Syretia.Data.IcpDataConverter
{
    /// <summary>
    /// Ninject fills the [Inject] properties and then calls Initialize through IInitializable, so
    /// every service below is available by the time AddIcp runs.
    /// </summary>
    public class IcpDataConverter : IIcpDataConverter, IInitializable
    {
        /// <summary>
        /// Remains null until Initialize runs; AddIcp dereferences it without a check.
        /// </summary>
        private IcpFile _icpFile;

        public void Initialize()
        {
            // Logger is already injected at this point, so the reader gets a working logger.
            _icpFile = new IcpFile(Logger);
        }

        [Inject]
        public IDialogService DialogService { get; set; }

        [Inject]
        public ICadCommandsScoper CadCommandsScoper { get; set; }

        [Inject]
        public ICharacteristicCreatorFillProperties CharacteristicCreatorFillProperties { get; set; }

        [Inject]
        public ICharacteristicClassLogic CharacteristicClassLogic { get; set; }

        [Inject]
        public ICharacteristicLogic CharacteristicLogic { get; set; }

        [Inject]
        public ICharacteristicTagLogic CharacteristicTagLogic { get; set; }

        [Inject]
        public IDocumentVersionLogic DocumentVersionLogic { get; set; }

        [Inject]
        public ILocalization Localization { get; set; }

        [Inject]
        public ILogging Logger { get; set; }

        [Inject]
        public ISpecialCategoryLogic SpecialCategoryLogic { get; set; }

        [Inject]
        public IToleranceTableService ToleranceTableService { get; set; }

        [Inject]
        public IViewModelFactory ViewModelFactory { get; set; }

        [Inject]
        public ISettingsManager SettingsManager { get; set; }

        [Inject]
        public IProjectLogic ProjectLogic { get; set; }

        [Inject]
        public IEventAggregator EventAggregator { get; set; }

        /// <summary>
        /// Returns the new DocumentVersion, or null if drawing conversion cannot be initialised or
        /// the user cancels the conversion dialog. It still returns the DocumentVersion when
        /// characteristic insertion fails. importBehavior is passed unchanged to the conversion
        /// dialog view model.
        /// </summary>
        public DocumentVersion AddIcp(InspectionPlanVersion inspectionPlan, string filePath, string importBehavior)
        {
            Logger.Trace("AddIcp");
            if (inspectionPlan == null) throw new ArgumentNullException(nameof(inspectionPlan));
            if (string.IsNullOrWhiteSpace(filePath)) throw new ArgumentNullException(nameof(filePath));
            // The checks run in order: null plan, blank path, then a missing file. Each one throws
            // before any parsing or UI work starts.
            if (!File.Exists(filePath)) throw new ArgumentException($"File does not exist: {filePath}", nameof(filePath));
            // Empty behaviour is allowed; otherwise only the exact Ask, ImportPaperSpaces or
            // ImportModel names are accepted, compared case-sensitively.
            if (!string.IsNullOrWhiteSpace(importBehavior) && !string.Equals(importBehavior, MultiLayoutImportOptionsEnum.Ask.ToString()) && !string.Equals(importBehavior, MultiLayoutImportOptionsEnum.ImportPaperSpaces.ToString()) && !string.Equals(importBehavior, MultiLayoutImportOptionsEnum.ImportModel.ToString()))
            {
                throw new ArgumentException($"ImportBehavior: {importBehavior} is not valid for ICP import");
            }
            // Parses the ICP file. DrawingFileName and Characteristics on the result drive the
            // rest of the import.
            var importedIcp = _icpFile.Import(filePath);

            // Title and original name both keep only the file name, so C:\plans\part.icp becomes
            // part.icp.
            var documentVersionToImportInto = new DocumentVersion
            {
                OriginalFileName = Path.GetFileName(filePath),
                Title = Path.GetFileName(filePath)
            };

            //Get picture filename - try the path given in the ICP file first, otherwise try to find it in the same folder as the ICP file:
            string imagePath = importedIcp.DrawingFileName;

            // If the stored drawing path is stale, the same file name is tried next to the ICP
            // file. For example, D:\old\part.dxf with the ICP now in C:\plans becomes
            // C:\plans\part.dxf.
            if (!File.Exists(imagePath))
            {
                //Re-write the path to the expected folder (since the icp could've been moved after its creation!):
                var folderName = Path.GetDirectoryName(filePath);
                // Path.GetDirectoryName returns null for a root path, and in that case the stored
                // path is kept for the dialog.
                if (folderName != null)
                {
                    var fileName = Path.GetFileName(imagePath);
                    imagePath = Path.Combine(folderName, fileName);
                }

                if (!File.Exists(imagePath))
                {
                    // Returns null when the user cancels. The blank-path branch below then clears
                    // the drawing name and the import continues without a drawing.
                    imagePath = GetFilePathWithDialog(imagePath);
                }
            }

            // Half of the drawing width and height. GenerateCharacteristic adds this to every
            // stamp and characteristic position. It stays (0,0,0) when there is no drawing or the
            // size cannot be read.
            var stampPosOffset = new Point3D(0, 0, 0);// Used to check if dxf is old style with +7/-7/-7, we must add stamp positions with this offset
            if (string.IsNullOrWhiteSpace(imagePath))
            {
                importedIcp.DrawingFileName = "";
            }
            else
            {
                // Both stay 0 if the raster size cannot be deduced, which makes the offset zero.
                double rasterWidth = 0;// only used for importing of .dxf, to see if it is old style
                double rasterHeigth = 0;
                var extension = Path.GetExtension(imagePath);

                //Import Picture
                if (extension.Equals(".dxf", StringComparison.OrdinalIgnoreCase) || extension.Equals(".dwg", StringComparison.OrdinalIgnoreCase) || extension.Equals(".pdf", StringComparison.OrdinalIgnoreCase))
                {
                    // CAD and PDF drawings go through the conversion view model. Every other
                    // extension is stored directly as an image in the else branch.
                    PdfToDxfResultDialogViewModel dlgVm = ViewModelFactory.CreatePdfToDxfResultDialogViewModel();
                    // Returning here leaves no DocumentVersion added and no characteristics
                    // created.
                    if (dlgVm.Initialize(imagePath, true, importBehavior) == false) return null;

                    // The progress display is finished before the modal dialog and restarted
                    // afterwards, so progress does not sit over the dialog.
                    if (dlgVm.AskUser)
                    {
                        EventAggregator.PublishEvent(new ProgramProgressFinishedEvent(""));
                        // Any result other than true, including null when the dialog is closed,
                        // cancels the import. The view model is uninitialised first.
                        if (DialogService.ShowDialog(dlgVm, null) != true)
                        {
                            dlgVm.Uninitialize();
                            return null;
                        }
                        EventAggregator.PublishEvent(new ProgramProgressStartEvent("Progress_ImportICP"));
                    }
                    // Only the first converted file is used. An empty result aborts the import
                    // after the view model has been uninitialised.
                    var documentVersionDescriptor = dlgVm.GetResultFilePaths().FirstOrDefault();
                    dlgVm.Uninitialize();
                    if (documentVersionDescriptor == null) return null;

                    if (extension.Equals(".pdf", StringComparison.OrdinalIgnoreCase))
                    {
                        try
                        {
                            // Uses the extents of page 1. For example, a page from (0,0) to
                            // (595,842) gives an offset of (297.5, 421). Any exception is
                            // swallowed and leaves the offset at zero.
                            PdfExtents extents = FlySdkWrapper.PdfGetPageSize(imagePath, 1, false);
                            double width = extents.urX - extents.llX;
                            double height = extents.urY - extents.llY;
                            stampPosOffset.X = width * 0.5;
                            stampPosOffset.Y = height * 0.5;
                        }
                        catch
                        {
                            // No pdf importer or other error -> assume no offset
                        }
                    }

                    //Add image as DocumentVersion:
                    DocumentVersionLogic.Add(documentVersionToImportInto, inspectionPlan, documentVersionDescriptor.FilePath, filePath, true);
                    // Keeps the source drawing path, not the converted file path returned by the
                    // dialog.
                    importedIcp.DrawingFileName = imagePath;
                }
                else
                {
                    //The given file is an image (jpg, png, ...), just store it:
                    importedIcp.DrawingFileName = DocumentVersionLogic.Add(documentVersionToImportInto, inspectionPlan, imagePath, filePath, false);

                    //This is here to support DXF with "old style" +7/-7/-7 offsets compared to 0/0/0
                    var rasterImportValues = CadCommandsScoper.Get(documentVersionToImportInto).CompareIsOldStyleRasterImport();
                    // Exactly three values are expected; the second and third are read as width
                    // and height. Any other shape only logs an error and leaves the offset at
                    // zero.
                    if (rasterImportValues != null && rasterImportValues.Count == 3)
                    {
                        rasterWidth = rasterImportValues.ElementAt(1);
                        rasterHeigth = rasterImportValues.ElementAt(2);
                    }
                    else
                    {
                        Logger.Error("AddIcp Couldn't deduce icp inputs raster size, this shouldn't happen");
                    }

                    // For example, a raster 14 wide and 10 high gives an offset of (7, 5).
                    stampPosOffset.X = rasterWidth * 0.5;
                    stampPosOffset.Y = rasterHeigth * 0.5;
                }
            }
            Logger.Info($"Add document (icp): {documentVersionToImportInto.OriginalFileName}");

            //Insert Characteristics
            //-------------------------
            inspectionPlan = InsertCharacteristics(documentVersionToImportInto, importedIcp, stampPosOffset);

            // InsertCharacteristics returns null on most failures, and the stamp-style sync is
            // then skipped. The inspectionPlan parameter is overwritten by that result.
            if (inspectionPlan != null) // null, if something went wrong during InsertCharacteristics
            {
                // Looks up the CAD commands for the same DocumentVersion used during insertion. A
                // null result skips the sync.
                var commands = CadCommandsScoper.Get(documentVersionToImportInto);

                if (commands != null)
                {
                    // sync StampStyle settings otherwise in CAD new stamps are created with wrong text characteristics
                    commands.SyncStampStyleToMatchDb();
                }
            }

            // Returned whether or not any characteristic was created.
            return documentVersionToImportInto;
        }


        /// <summary>
        /// Asks the user to locate a missing file. Returns the chosen path, or null when the input
        /// is blank or the dialog is not confirmed.
        /// </summary>
        private string GetFilePathWithDialog(string filePath)
        {
            Logger.Trace("GetFilePathWithDialog");

            if (string.IsNullOrWhiteSpace(filePath)) return null;

            var extension = Path.GetExtension(filePath);
            var fileName = Path.GetFileName(filePath);
            var directory = Path.GetDirectoryName(filePath);
            // Directory.Exists is false for a null or missing folder, so the dialog then opens in
            // the process working directory.
            if (!Directory.Exists(directory)) directory = Directory.GetCurrentDirectory();
            // The filter lists only the missing file's extension without its dot, for example
            // ".dxf" becomes "dxf". The title appends the file name in brackets.
            var dlgSettings = new OpenFileDialogSettings
            {
                DefaultExt = extension ?? "",
                InitialDirectory = directory,
                Multiselect = false,
                Filter = new[] { extension.TrimStart(new[] { '.' }) },
                Title = Localization.GetLocalizedStringFromResource("UIResources", "DialogTitleOpenMissingFile") + ": [" + fileName + "]"
            };
            if (DialogService.ShowOpenFileDialog(dlgSettings) == true)
                filePath = dlgSettings.FileName;
            else
                filePath = null;
            return filePath;
        }

        /// <summary>
        /// Returns the plan from GenerateCharacteristic, or null when a prerequisite is missing.
        /// Exceptions are shown in a dialog instead of propagating. If one is thrown after the plan
        /// was read, that plan is still returned, and AddIcp then goes on to sync the stamp style.
        /// </summary>
        private InspectionPlanVersion InsertCharacteristics(DocumentVersion documentVersion, Contract.DataClasses.File icp, Point3D stampPosOffset)
        {
            Logger.Trace("InsertCharacteristics");

            InspectionPlanVersion inspectionPlan = null;
            ICadCommands commands = null;

            try
            {
                inspectionPlan = documentVersion?.InspectionPlanVersion;
                if (inspectionPlan == null) return null;
                if (icp?.Characteristics == null) return null;

                var characteristicClasses = CharacteristicClassLogic.Get();
                if (characteristicClasses == null) return null;

                // Rewrites every negative OldTelvatecId to -1 on the class objects themselves,
                // then sorts by id and then by name. GenerateCharacteristic takes the first match,
                // so this order decides which class wins when ids or names repeat.
                characteristicClasses = characteristicClasses.Select(x => { if (x.OldTelvatecId < 0) x.OldTelvatecId = -1; return x; }).OrderBy(x => x.OldTelvatecId).ThenBy(x => x.FriendlyName).ToList();

                // The same CAD commands instance is used to create every characteristic and stamp
                // for this document.
                commands = CadCommandsScoper.Get(documentVersion);
                if (commands == null) return null;

                inspectionPlan = GenerateCharacteristic(documentVersion, icp.Characteristics, characteristicClasses, commands, stampPosOffset);
            }
            catch (Exception ex)
            {
                DialogService.ShowExceptionDialog(ex);
            }

            return inspectionPlan;
        }

        /// <summary>
        /// Works in two passes. The first builds one Characteristic per ICP entry with a number
        /// parsed from the stamp text, then lets CharacteristicLogic settle the numbers. The second
        /// converts and stores each one. dbChars and icpCharacteristics must stay index-aligned.
        /// Skipped entries are left out of the stored list but still use up a SortNumber.
        /// </summary>
        private InspectionPlanVersion GenerateCharacteristic(DocumentVersion documentVersion, IList<IcpCharacteristic> icpCharacteristics, IEnumerable<CharacteristicClass> classes, ICadCommands cadCommands, Point3D offset)
        {
            Logger.Trace("GenerateCharacteristic");

            if (documentVersion == null) throw new ArgumentNullException(nameof(documentVersion));
            if (icpCharacteristics == null) throw new ArgumentNullException(nameof(icpCharacteristics));
            if (classes == null) throw new ArgumentNullException(nameof(classes));
            if (cadCommands == null) throw new ArgumentNullException(nameof(cadCommands));

            InspectionPlanVersion inspectionPlan = documentVersion.InspectionPlanVersion;
            if (inspectionPlan == null) return null;

            var dbChars = new List<Characteristic>();
            // One empty list per characteristic, kept parallel to dbChars for the number
            // evaluation.
            var dbUsedNumbers = new List<List<Characteristic>>();

            // Create db objects for characteristics
            int sortSortNumber = 0;
            // SortNumber is a 1-based string in file order: "1", "2", and so on.
            foreach (var icpChar in icpCharacteristics)
            {
                var newDbChar = new Characteristic
                {
                    Id = Guid.NewGuid(),
                    SortNumber = $"{++sortSortNumber}"
                };

                // A missing stamp or text is treated as an empty string. That fails the pattern
                // and ends up as an empty prefix with no number.
                var txt = icpChar.Stamp?.Text ?? string.Empty;

                // Splits the text at its first run of digits. For example, "A12b" gives prefix
                // "A", number 12 and postfix "b", while "X" has no digits and gives prefix "X"
                // with a null number.
                if (Regex.IsMatch(txt, @"^(?<prefix>\D*)(?<digit>\d+)(?<postfix>.*)$"))
                {
                    var match = Regex.Match(txt, @"^(?<prefix>\D*)(?<digit>\d+)(?<postfix>.*)$");
                    // The result of TryParse is ignored, so a digit run too long for int, such as
                    // "99999999999", stores number 0.
                    int.TryParse(match.Groups["digit"].Value, out var stampNumber);

                    newDbChar.Prefix = match.Groups["prefix"].Value;
                    newDbChar.CharacteristicNumber = stampNumber;
                    newDbChar.Postfix = match.Groups["postfix"].Value;
                }
                else
                {
                    newDbChar.Prefix = txt;
                    newDbChar.CharacteristicNumber = null;
                }

                dbChars.Add(newDbChar);
                dbUsedNumbers.Add(new List<Characteristic>());
            }

            // Evaluate characteristic numbers
            var numbersToSet = CharacteristicLogic.UsedNumbersAddUnchangedIfPossible(documentVersion.Id, inspectionPlan.Id, true, dbChars, dbUsedNumbers);
            // The second loop reads dbChars[i] after this call, so the lists passed by ref must
            // stay aligned with icpCharacteristics.
            CharacteristicLogic.CharacteristicNumberSetterHelper(numbersToSet.Item1, numbersToSet.Item2, ref dbChars, ref dbUsedNumbers);

            var resultCharacteristics = new List<Characteristic>();

            //Iterate Characteristics
            for (var i = 0; i < icpCharacteristics.Count; i++)
            {
                var icpCharacteristic = icpCharacteristics[i];
                var newCharacteristic = dbChars[i];

                // Moves the ICP stamp and its target point by the drawing offset, in place, before
                // CreateStamp reads them. Entries without a stamp are left as they are here.
                if (icpCharacteristic.Stamp != null)
                {
                    icpCharacteristic.Stamp.Position.X += offset.X;
                    icpCharacteristic.Stamp.Position.Y += offset.Y;
                    icpCharacteristic.Stamp.CharacteristicPosition.X += offset.X;
                    icpCharacteristic.Stamp.CharacteristicPosition.Y += offset.Y;
                }

                //Convert Type
                switch (icpCharacteristic.Type)
                {
                    // Measured values become Variable characteristics. Nominal value and both
                    // tolerances are normalised by IcpDoublesToUiFormat.
                    case CharacteristicTypeEnum.Messwert:
                        newCharacteristic.CharacteristicType = CharacteristicTypesEnum.Variable;
                        newCharacteristic.NominalValue = IcpDoublesToUiFormat(icpCharacteristic.UsedTextElements.Value);
                        newCharacteristic.UpperTolerance = IcpDoublesToUiFormat(icpCharacteristic.UsedTextElements.Tolerance1);
                        newCharacteristic.LowerTolerance = IcpDoublesToUiFormat(icpCharacteristic.UsedTextElements.Tolerance2);
                        // Because of &&, FindToleranceTable only runs when the ICP flag is set.
                        // When it succeeds, it also writes the table id and column onto
                        // newCharacteristic.
                        newCharacteristic.UseToleranceTable = icpCharacteristic.UseToleranceTable && FindToleranceTable(icpCharacteristic.ToleranceTableName, icpCharacteristic.ToleranceTableColumn, ref newCharacteristic);
                        newCharacteristic.Fit = icpCharacteristic.UsedTextElements.Fit;
                        break;
                    case CharacteristicTypeEnum.Information:
                        newCharacteristic.CharacteristicType = CharacteristicTypesEnum.Attributive;
                        break;
                    default:
                        // Any other ICP type becomes None, and no value or tolerance fields are
                        // filled.
                        newCharacteristic.CharacteristicType = CharacteristicTypesEnum.None;
                        break;
                }

                //Convert Special Category
                var specialCategories = SpecialCategoryLogic.GetList(inspectionPlan.ProjectId);

                // Picks the first category whose comma-separated MappedIcpIds contains the ICP
                // special type id. The category list is fetched again for every characteristic.
                var specialCategory = specialCategories.FirstOrDefault(cat => cat.MappedIcpIds.CsvToIntArray().ToList().Contains((int)icpCharacteristic.SpecialCharacteristicTypeId))?.Id;

                // Fallback order is the CommonCharacteristic category, then the first category in
                // the list, then Guid.Empty if the list is empty.
                newCharacteristic.SpecialCategoryId = specialCategory ?? specialCategories.FirstOrDefault(cat => cat.Id == CategoryConstants.CommonCharacteristic)?.Id ?? specialCategories.FirstOrDefault()?.Id ?? Guid.Empty;

                //Adjust Special Category
                if (icpCharacteristic.Class == CharacteristicClassEnum.DIM_)
                {
                    // DIM_ is treated as FTOL, so the class lookup below searches for FTOL's id.
                    icpCharacteristic.Class = CharacteristicClassEnum.FTOL;
                }

                // The trz and label overrides run only when the active project has special
                // categories.
                if (ProjectLogic.ActiveProject.SpecialCategories != null)
                {
                    if (icpCharacteristic.Class == CharacteristicClassEnum.trz)
                    {
                        icpCharacteristic.Class = CharacteristicClassEnum.Undefined;
                        // trz is reset to Undefined and mapped to TheoreticalDimension. Because
                        // its class is now Undefined, the label check below can still override
                        // this with ControlDimension.
                        newCharacteristic.SpecialCategoryId = ProjectLogic.ActiveProject.SpecialCategories.FirstOrDefault(sc => sc.Id == CategoryConstants.TheoreticalDimension)?.Id
                                                              ?? specialCategories.FirstOrDefault(cat => cat.Id == CategoryConstants.CommonCharacteristic)?.Id
                                                              ?? specialCategories.FirstOrDefault()?.Id ?? Guid.Empty;
                    }

                    // The label is compared with a localized resource string, so whether it
                    // matches depends on the current UI culture.
                    if (icpCharacteristic.Label == Localization.GetLocalizedStringFromResource("Cad.Characteristic.Labels", "Characteristic") && icpCharacteristic.Class == CharacteristicClassEnum.Undefined)
                    {
                        // Class undefined --> Classic Char --> "Prüfmerkmal" --> map to ControlDimension
                        newCharacteristic.SpecialCategoryId = ProjectLogic.ActiveProject.SpecialCategories.FirstOrDefault(sc => sc.Id == CategoryConstants.ControlDimension)?.Id
                                                              ?? specialCategories.FirstOrDefault(cat => cat.Id == CategoryConstants.CommonCharacteristic)?.Id
                                                              ?? specialCategories.FirstOrDefault()?.Id ?? Guid.Empty;
                    }

                }

                // Undefined looks the class up by FriendlyName "Undefined", ignoring case. Any
                // other class matches OldTelvatecId against the enum's numeric value, taking the
                // first hit in the sorted order.
                CharacteristicClass characteristicClass = icpCharacteristic.Class == CharacteristicClassEnum.Undefined
                    ? classes.FirstOrDefault(x => x.FriendlyName.Equals("Undefined", StringComparison.OrdinalIgnoreCase))
                    : classes.FirstOrDefault(x => x?.OldTelvatecId == (int)icpCharacteristic.Class);

                if (characteristicClass != null)
                {
                    // Success
                    newCharacteristic.ClassId = characteristicClass.Id;
                    // Units are copied from the class only for measured values.
                    if (icpCharacteristic.Type == CharacteristicTypeEnum.Messwert)
                    {
                        newCharacteristic.NominalUnit = characteristicClass.NominalUnit;
                        newCharacteristic.ToleranceUnit = characteristicClass.ToleranceUnit;
                    }
                }
                else
                {
                    // Skip current char -> invalid class.
                    string notFoundMessage = string.Format(Localization.GetLocalizedStringFromResource("UIResources", "CharacteristicClassNotFoundException"), icpCharacteristic?.Class.ToString(), icpCharacteristic?.Id);
                    // One exclamation dialog per unmatched characteristic. The entry is then
                    // skipped and is neither stored nor stamped.
                    var settings = new MessageBoxSettings { Icon = MessageBoxImage.Exclamation, Message = notFoundMessage };
                    DialogService.ShowInfoDialog(settings);
                    continue;
                }

                //Convert Rest
                newCharacteristic.Text = icpCharacteristic.ParserTextElements?.Value;
                // Count is converted to int with a cast.
                newCharacteristic.IcpId = icpCharacteristic.Id;
                newCharacteristic.Count = (int)icpCharacteristic.Count;

                // Collects the ObjectIds of the non-null CAD element infos as the elements this
                // characteristic references.
                var originalElements = icpCharacteristic.CadElementInfos.WhereNotNull().Select(c => c.ObjectId).ToArray();

                // Adjust original elements if some are replaced already
                var repairParams = new ParamsRepairIcpInput
                {
                    OriginalCadElements = originalElements,
                    OriginalText = icpCharacteristic.OriginalText,
                    TextPosition = icpCharacteristic.TextPosition,
                    BoundingBox = icpCharacteristic.BoundingBox
                };
                // The CAD side returns the elements to reference, possibly substituted using the
                // original text, text position and bounding box.
                var substitutedElements = cadCommands.CompareIcpRepairSubstituteReferencedCadElements(repairParams);

                // SequenceEqual compares order as well as content. Any difference clears the
                // parent block id on the ICP characteristic.
                if (!substitutedElements.SequenceEqual(originalElements))
                {
                    icpCharacteristic.ParentCadBlockId = string.Empty;
                }

                var cadCharParams = new CadCharacteristic
                {
                    ReferencedElements = substitutedElements.ToArray()
                };

                // The CAD characteristic is created first, because its handle is passed to
                // CreateStamp to link the stamp to it.
                string handle = cadCommands.CreateCadCharacteristic(cadCharParams);
                var referencedCadCharacteristic = new ReferencedCadCharacteristic
                {
                    VersionId = documentVersion.Id,
                    Handle = handle
                };
                newCharacteristic.ReferencedCadCharacteristics = new List<ReferencedCadCharacteristic>
                {
                    referencedCadCharacteristic
                };

                // The stamp template comes from the special category finally chosen above, after
                // all overrides.
                var template = SpecialCategoryLogic.Get(newCharacteristic.SpecialCategoryId).StampTemplate;

                //Add Stamps
                newCharacteristic.Stamps = new List<Stamp>();

                // Builds the stamp caption from the settled number, padded to the configured
                // minimum digit count.
                var actStampTxt = newCharacteristic.StampNumberFull(SettingsManager.Settings.MinimumStampNumberDigits.Value);
                var stam = CreateStamp(handle, documentVersion, icpCharacteristic, actStampTxt, cadCommands, template);

                if (stam != null)
                {
                    newCharacteristic.Stamps.Add(stam);
                }
                else
                {
                    // This means that stamp creation failed. Wo we remove characteristic from used numbers list.
                    CharacteristicLogic.UsedNumbersRemoveCharEntry(newCharacteristic.Id);
                    continue; //We can't handle the characteristic without a stamp.
                }

                // Writes the final formatted number back to the ICP stamp text. Only reached when
                // a stamp exists.
                icpCharacteristic.Stamp.Text = newCharacteristic.StampNumberFull(SettingsManager.Settings.MinimumStampNumberDigits.Value);

                //Convert Rest
                newCharacteristic.Class = characteristicClass;
                newCharacteristic.OriginalCadText = icpCharacteristic.OriginalText;
                // Overwrites the parser text set earlier. The final text is UsedTextElements.Text
                // when present, and otherwise the original CAD text.
                newCharacteristic.Text = icpCharacteristic.OriginalText;

                if (icpCharacteristic.UsedTextElements != null)
                {
                    newCharacteristic.Text = icpCharacteristic.UsedTextElements.Text;

                    // A non-empty AdditionalInfo is appended after a space. For example, "10" and
                    // "typ." give "10 typ.".
                    if (icpCharacteristic?.UsedTextElements?.AdditionalInfo != null && icpCharacteristic.UsedTextElements.AdditionalInfo != "")
                    {
                        newCharacteristic.Text = $"{newCharacteristic.Text} {icpCharacteristic.UsedTextElements.AdditionalInfo}";
                    }
                }

                // Set localized properties
                var lp = new LocalizedCharacteristic
                {
                    LanguageCode = Localization.CurrentCulture.TwoLetterISOLanguageName,
                    Label = CharacteristicCreatorFillProperties.GetLabel(newCharacteristic),
                    Comment = icpCharacteristic.Comment
                };
                // Only one localized entry is stored, in the two-letter language of the current
                // culture.
                newCharacteristic.LocalizedProperties = new List<LocalizedCharacteristic> { lp };
                // Stored before UpdateGuids, which reads CharacteristicId and StampId from the
                // referenced entries to tag the CAD objects.
                CharacteristicLogic.Add(inspectionPlan, newCharacteristic);
                resultCharacteristics.Add(newCharacteristic);

                //Update Guids of CAD-Elements with Db Id
                UpdateGuids(documentVersion, newCharacteristic, cadCommands);

                // Create tags with mapped ICP tag types
                var charTags = ProjectLogic.ActiveProject?.CharacteristicTags?.Where(ct => !string.IsNullOrEmpty(ct?.MappedIcpIds));
                // Adds every project tag whose MappedIcpIds contains the ICP special type id.
                // Several tags can match one characteristic.
                if (charTags != null)
                {
                    foreach (var charTag in charTags)
                    {
                        if (!charTag.MappedIcpIds.CsvToIntArray().Contains((int)icpCharacteristic.SpecialCharacteristicTypeId))
                        {
                            continue;
                        }

                        CharacteristicTagLogic.Add(charTag, newCharacteristic, false);
                    }
                }
            }

            // One event covers all characteristics stored in this run. Skipped entries are not in
            // the list. An exception inside the loop leaves the method before this event is
            // published.
            EventAggregator.PublishEvent(new CharacteristicsAddedEvent(resultCharacteristics, documentVersion, CharacteristicsAddedEventSourceEnum.Import));
            return inspectionPlan;
        }

        /// <returns>true if table found, or no comparison possible</returns>
        private bool FindToleranceTable(string toleranceTableName, string toleranceTableColumn, ref Characteristic characteristic)
        {
            // Returns false for a missing table, a disabled table, or a column that is not in the
            // table's columns. The characteristic is changed only when all three checks pass. The
            // log messages put a literal '$' in front of the table name.
            IToleranceTable table = ToleranceTableService.GetTable(toleranceTableName);
            if (table == null)
            {
                Logger.Warn($"Tolerance table {'$'}{toleranceTableName} was not found.");
                return false;
            }
            if (!table.Enabled)
            {
                Logger.Warn($"Tolerance table {'$'}{toleranceTableName} is not enabled.");
                return false;
            }
            if (!ToleranceTableService.GetColumnNames(table.Id).Contains(toleranceTableColumn))
            {
                Logger.Warn($"Tolerance table column {toleranceTableColumn} is not valid for tolerance table {'$'}{toleranceTableName}.");
                return false;
            }

            // These two fields are the only effect on the characteristic passed by ref.
            characteristic.ToleranceTableId = table.Id;
            characteristic.ToleranceTableColumn = toleranceTableColumn;
            return true;
        }

        /// <summary>
        /// Normalises an ICP number string for display, reading it with the invariant culture.
        /// Blank input gives an empty string.
        /// </summary>
        private string IcpDoublesToUiFormat(string input)
        {
            // Here must be used English because ICP files are in English always.

            //This method removes trailing zeros from the ICP when the corresponding setting is active
            if (string.IsNullOrWhiteSpace(input)) return string.Empty;
            // With the setting off, only one leading '+' is removed, so "+0.10" becomes "0.10".
            if (!SettingsManager.Settings.RemoveInsignificantTrailingZeros.Value)
            {
                return input.StartsWith("+") ? input.Substring(1) : input;
            }

            // With the setting on, the value is parsed and printed again, which drops trailing
            // zeros and any sign: "+0.100" becomes "0.1". NumberStyles.Any also accepts group
            // separators, so "1,000" becomes "1000".
            if (double.TryParse(input, NumberStyles.Any, NumberFormatInfo.InvariantInfo, out var result))
            {
                // Anything that does not parse, such as "H7", falls through and gives an empty
                // string.
                return result.ToString(CultureInfo.InvariantCulture);
            }

            // Is not double format of a string;
            return string.Empty;
        }

        /// <summary>
        /// Writes database ids onto the CAD characteristic and stamp objects, found by handle, for
        /// entries of this document version only. Returns silently if any argument is null.
        /// </summary>
        private void UpdateGuids(DocumentVersion documentVersion, Characteristic characteristic, ICadCommands cadCommands)
        {
            Logger.Trace("UpdateGuids");

            if (documentVersion == null) return;
            if (characteristic == null) return;
            if (cadCommands == null) return;

            try
            {
                //Characteristics
                var charsToModify = characteristic.ReferencedCadCharacteristics
                                   .Where(x => x != null)
                                   .Where(x => x.VersionId == documentVersion.Id)
                                   .Select(x => new CadCharacteristic
                                   {
                                       Handle = x.Handle,
                                       Guid = x.CharacteristicId
                                   }).ToList();

                // Called even when the list is empty. Stamps, by contrast, are sent only when at
                // least one exists.
                cadCommands.ModifyCadCharacteristics(charsToModify);

                //Stamps
                var stampsToModify = characteristic.Stamps
                    .Where(x => x != null)
                    .SelectMany(x => x.ReferencedCadStamps)
                    .Where(x => x != null)
                    .Where(x => x.VersionId == documentVersion.Id)
                    .Select(x => new CadStamp
                    {
                        Handle = x.Handle,
                        Guid = x.StampId
                    }).ToList();
                if (stampsToModify.Any())
                {
                    cadCommands.ModifyCadStamps(stampsToModify);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, " Error Updating Guids");
                // After logging, the exception is rethrown. It ends GenerateCharacteristic's loop
                // and reaches the dialog in InsertCharacteristics.
                throw;
            }
        }

        /// <summary>
        /// Creates the database stamp and its CAD stamp. Returns null on null arguments, on a
        /// missing ICP stamp, or on any exception; exceptions, including a null template, are shown
        /// in a dialog first.
        /// </summary>
        private Stamp CreateStamp(string characteristicHandle, DocumentVersion documentVersion, IcpCharacteristic icpCharacteristic, string stampText, ICadCommands cadCommands, StampTemplate template)
        {
            Logger.Trace("CreateStamp");

            if (documentVersion == null) return null;
            if (icpCharacteristic == null) return null;
            if (cadCommands == null) return null;

            Stamp resultStamp;
            try
            {
                // A missing ICP stamp returns null, and GenerateCharacteristic then skips the
                // characteristic.
                var icpStamp = icpCharacteristic.Stamp;
                if (icpStamp == null) return null;


                resultStamp = new Stamp
                {
                    Text = stampText,
                    StampTemplateId = template.Id
                };

                // Uses the template's CAD handle for this document version, or null when there is
                // none.
                var handleTemplate = template.ReferencedCadStampTemplates?.FirstOrDefault(s => s.VersionId == documentVersion.Id)?.Handle;

                var cadStamp = new CadStamp
                {
                    Caption = stampText,
                    // Stamp position means position where line origins. ICP inserts it evidently from the bottom left corner of it.
                    Center = icpStamp.Position,
                    Destination = icpStamp.CharacteristicPosition,
                    Guid = resultStamp.Id,
                    TemplateHandle = handleTemplate,
                    TemplateBitFlags = UseTemplateBitFlags.All,    // ICP overwrites everything
                    CharacteristicHandle = characteristicHandle,
                    ParentCadBlockId = icpStamp.CadBlockId
                };

                // The returned handle is stored in ReferencedCadStamp so that UpdateGuids can
                // later find this CAD stamp by handle.
                string stampHandle = cadCommands.CreateCadStamp(cadStamp);

                var referencedCadStamp = new ReferencedCadStamp
                {
                    VersionId = documentVersion.Id,
                    Handle = stampHandle
                };
                var refStamList = new List<ReferencedCadStamp>
                {
                    referencedCadStamp
                };
                resultStamp.ReferencedCadStamps = refStamList;
            }
            catch (Exception stampException)
            {
                resultStamp = null;
                DialogService.ShowExceptionDialog(stampException);
            }

            return resultStamp;
        }
    }
}
