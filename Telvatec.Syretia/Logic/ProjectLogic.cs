/*
 * Manages the lifecycle of the active inspection project: creating it either as a new database
 * file or as an in-memory data object, opening an existing file, updating, saving, backing up and
 * closing it. Open loads the database through the loader and reads the first project with its
 * related collections into ActiveProject. It then creates CAD command objects for each document
 * version, publishes ProjectOpenedEvent and runs a fixed sequence of repair passes that reconcile
 * characteristics, stamps and their CAD references. Those passes and the save path fetch
 * per-version CAD commands through the scoper with Get, so they depend on Open having called
 * Create for each version first; Close clears the scoper. Database work goes through
 * DatabaseContextProxy, while CreateDataObject fills IDatabaseData instead, and a change of the
 * minimum stamp number digits setting re-renders all stamp texts while a project is active.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Telvatec.Syretia.Cad.Contract;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataClasses;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.CrossCutting.Settings;
using Telvatec.Syretia.Data.DatabaseContext;
using Telvatec.Syretia.Logic.CadCommands.Contract;
using Telvatec.Syretia.Logic.Events;
using Telvatec.Syretia.Logic.ToleranceTableService.Contract;
using Telvatec.Syretia.Ui.Interactivity.Contract;
using Telvatec.Syretia.Ui.SharedViewModels;
using Microsoft.EntityFrameworkCore;

namespace Telvatec.Syretia.Logic
{
    /// <summary>
    /// Besides ActiveProject it keeps no project data of its own; each call reads from and writes
    /// to the loaded database and the CAD documents.
    /// </summary>
    public class ProjectLogic : IProjectLogic
    {
        /// <summary>
        /// Hands out one CAD command object per document version: Create in Open makes them, the
        /// later passes and UpdateDatabase fetch them with Get, and Close drops them all with
        /// Clear.
        /// </summary>
        private readonly ICadCommandsScoper _cadCommandsScoper;
        /// <summary>
        /// Owns the database file: creating, loading, saving, templating, backing up and closing
        /// it; its TempFilePath also decides what GetActive returns.
        /// </summary>
        private readonly IDatabaseLoader _databaseLoader;
        private readonly IEventAggregator _eventAggregator;
        private readonly ILogging _logger;
        private readonly IMasterData _masterData;
        private readonly ISettingsManager _settingsManager;
        private readonly IDialogService _dialogService;
        /// <summary>
        /// Runs actions and queries against the database context for the file-based paths;
        /// CreateDataObject does not use it and works on _databaseData instead.
        /// </summary>
        private readonly DatabaseContextProxy _databaseContextProxy;
        /// <summary>
        /// Target of CreateDataObject; its IsValid carries that method's result.
        /// </summary>
        private readonly IDatabaseData _databaseData;
        private readonly ICharacteristicLogic _characteristicLogic;
        private readonly ILocalization _localization;

        public ProjectLogic(
            ILogging logger,
            IDatabaseLoader databaseLoader,
            ISettingsManager settingsManager,
            IEventAggregator eventAggregator,
            ICadCommandsScoper cadCommandsScoper,
            IMasterData masterData,
            IDialogService dialogService,
            DatabaseContextProxy databaseContextProxy,
            IDatabaseData databaseData,
            ICharacteristicLogic characteristicLogic,
            ILocalization localization)
        {
            // Every dependency is required, so a null argument fails construction at once instead
            // of at first use.
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _databaseLoader = databaseLoader ?? throw new ArgumentNullException(nameof(databaseLoader));
            _settingsManager = settingsManager ?? throw new ArgumentNullException(nameof(settingsManager));
            _eventAggregator = eventAggregator ?? throw new ArgumentNullException(nameof(eventAggregator));
            _cadCommandsScoper = cadCommandsScoper ?? throw new ArgumentNullException(nameof(cadCommandsScoper));
            _masterData = masterData ?? throw new ArgumentNullException(nameof(masterData));
            _dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
            _databaseContextProxy = databaseContextProxy ?? throw new ArgumentNullException(nameof(databaseContextProxy));
            _databaseData = databaseData ?? throw new ArgumentNullException(nameof(databaseData));
            _characteristicLogic = characteristicLogic ?? throw new ArgumentNullException(nameof(characteristicLogic));
            _localization = localization ?? throw new ArgumentNullException(nameof(localization));
            // Stamp texts depend on this setting through StampNumberFull, so a change of the
            // digits re-renders them; the handler does nothing while no project is active.
            settingsManager.Settings.MinimumStampNumberDigits.OnValueChanged += OnMinStampNumberDigitsChanged;
        }

        /// <summary>
        /// Set by Create and Open, cleared by Close and by a failed Create; GetActive can still
        /// return null while this is set.
        /// </summary>
        public Project ActiveProject { get; private set; }

        /// <summary>
        /// Creates a new database file for the project and makes it active. A null descriptor or
        /// empty title returns false without touching ActiveProject; otherwise the result reports
        /// whether creation succeeded, and any exception is shown in a dialog instead of being
        /// thrown.
        /// </summary>
        public bool Create(ProjectDescriptor projectDescriptor, bool autoCreateInspectionPlanVersion)
        {
            _logger.Trace("Create: " + projectDescriptor?.Title);
            if (projectDescriptor == null)
            {
                return false;
            }
            if (string.IsNullOrEmpty(projectDescriptor.Title))
            {
                return false;
            }
            var project = new Project
                          {
                              Title                  = projectDescriptor.Title,
                              Description            = projectDescriptor.Description,
                              InspectionPlanVersions = new List<InspectionPlanVersion>()
                          };
            // The optional first inspection plan version starts at version A with a localized
            // title and an empty document version list, so it is stored together with the project.
            if (autoCreateInspectionPlanVersion)
            {
                project.InspectionPlanVersions.Add(
                    new InspectionPlanVersion
                    {
                        Title = _localization.GetLocalizedStringFromResource("UIResources",
                                        "NewInspectionPlanDialogTitleText"),
                        Version           = "A",
                        Description       = string.Empty,
                        DocumentVersions = new List<DocumentVersion>()
                    });
            }
            try
            {
                _logger.Info("Create new project: " + projectDescriptor?.Title);
                // The file name is the title with each invalid file-name character removed and the
                // remaining pieces joined by underscores: a title of Part/01 splits at the slash
                // into Part and 01 and becomes Part_01.icpx.
                var fileName = string.Join("_",
                                           project.Title.Split(Path.GetInvalidFileNameChars()));
                _databaseLoader.CreateDatabase(fileName + ".icpx");
                // Tolerance tables are set on the in-memory project before it is added below, so
                // the defaults are stored by the same SaveChanges.
                SetToleranceTablesFromSettings(project);
                _characteristicLogic.ResetUsedNumbersForProject(project);
                // Project and master data are added in one operation and stored by one
                // SaveChanges; errors inside AddMasterDataToProject are only shown, so the project
                // is still saved even without its master data.
                _databaseContextProxy.ExecuteDbOperation(context => 
                {
                    context.Projects.Add(project);
                    AddMasterDataToProject(context, project);
                    context.SaveChanges();
                });
                // ActiveProject is set and the event published only after the save returned, so
                // subscribers receive a stored project.
                ActiveProject = project;
                _eventAggregator.PublishEvent(new ProjectOpenedEvent(project));
            }
            catch (Exception e)
            {
                ActiveProject = null;
                _dialogService.ShowExceptionDialog(e);
            }
            return ActiveProject != null;
        }

        /// <summary>
        /// Builds the project as an in-memory data object through IDatabaseData rather than a
        /// database file: no file, no ActiveProject change and no ProjectOpenedEvent. The outcome
        /// is stored in _databaseData.IsValid and returned; an invalid descriptor also sets IsValid
        /// to false, and exceptions are logged as fatal instead of shown.
        /// </summary>
        public bool CreateDataObject(ProjectDescriptor projectDescriptor, bool autoCreateInspectionPlanVersion)
        {
            _logger.Trace("CreateDataObject: " + projectDescriptor?.Title);
            var success = projectDescriptor != null && !string.IsNullOrEmpty(projectDescriptor.Title);
            if (success)
            {
                try
                {
                    _databaseLoader.CreateDatabaseData(projectDescriptor);
                    // The project is read back from _databaseData, so tolerance tables and master
                    // data are attached to the instance it holds.
                    var project = _databaseData.QueryProject();
                    SetToleranceTablesFromSettings(project);
                    // These overloads take no context; each links the items to the project by
                    // navigation and Id and also adds them to the matching _databaseData
                    // collection.
                    AddCharacteristicClasses(project);
                    AddCharacteristicTags(project);
                    AddSpecialCategoriesWithStampTemplates(project);
                }
                catch (Exception e)
                {
                    _logger.Fatal(e);
                    success = false;
                }
            }
            _databaseData.IsValid = success;
            return _databaseData.IsValid;
        }

        /// <summary>
        /// Builds the copy used when FixLegacyProjectsWithSharedCharacteristics splits a
        /// characteristic. Id, CompareSourceId, DirectCompareSourceId, Stamps and
        /// CharacteristicInspectionPlanVersions are not taken over; the caller sets them and also
        /// replaces ReferencedCadCharacteristics. SortNumber is set to 9999, a value
        /// FixMissingSortNumbers treats as needing renumbering, and Open runs that pass after the
        /// split.
        /// </summary>
        private static Characteristic CreateCharacteristicFromSource(Characteristic sourceCharacteristic)
        {
            return new Characteristic()
            {
                CharacteristicNumber = sourceCharacteristic.CharacteristicNumber,
                CharacteristicType = sourceCharacteristic.CharacteristicType,
                ClassId = sourceCharacteristic.ClassId,
                ConditionsString = sourceCharacteristic.ConditionsString,
                Count = sourceCharacteristic.Count,
                CustomProperties = sourceCharacteristic.CustomProperties,
                Deleted = sourceCharacteristic.Deleted,
                Fit = sourceCharacteristic.Fit,
                LowerTolerance = sourceCharacteristic.LowerTolerance,
                MinMax = sourceCharacteristic.MinMax,
                NominalUnit = sourceCharacteristic.NominalUnit,
                NominalValue = sourceCharacteristic.NominalValue,
                OriginalCadText = sourceCharacteristic.OriginalCadText,
                Reference = sourceCharacteristic.Reference,
                ReferencedCadCharacteristics = sourceCharacteristic.ReferencedCadCharacteristics,
                ReferenceSystem = sourceCharacteristic.ReferenceSystem,
                SourceId = sourceCharacteristic.SourceId,
                SpecialCategoryId = sourceCharacteristic.SpecialCategoryId,
                Text = sourceCharacteristic.Text,
                ToleranceTableColumn = sourceCharacteristic.ToleranceTableColumn,
                ToleranceTableId = sourceCharacteristic.ToleranceTableId,
                ToleranceUnit = sourceCharacteristic.ToleranceUnit,
                UpperTolerance = sourceCharacteristic.UpperTolerance,
                UseToleranceTable = sourceCharacteristic.UseToleranceTable,
                SourceType = sourceCharacteristic.SourceType,
                IcpId = sourceCharacteristic.IcpId,
                SortNumber = "9999",
                Postfix = sourceCharacteristic.Postfix,
                Prefix = sourceCharacteristic.Prefix
            };
        }

        /// <summary>
        /// Loads a project file and makes its first project active. A blank path returns null; a
        /// missing file throws ArgumentException before the try, so that case reaches the caller.
        /// Any later exception is shown in a dialog and the current ActiveProject is returned,
        /// which can be null.
        /// </summary>
        public Project Open(string filePath)
        {
            _logger.Info("Open project: " + filePath);
            if (string.IsNullOrWhiteSpace(filePath))
            {
                return null;
            }
            if (!File.Exists(filePath))
            {
                throw new ArgumentException("File does not exist: " + filePath, nameof(filePath));
            }
            try
            {
                _databaseLoader.LoadDatabase(filePath);
                // The first project is read with its tags, classes, categories, templates and plan
                // versions with their document versions; a file without a project leaves
                // ActiveProject null, the loop below then throws, and the catch shows it.
                ActiveProject = _databaseContextProxy.ExecuteDbFunc(context => context.Projects
                                                                                 .Include(x => x.CharacteristicTags)
                                                                                 .Include(x => x.CharacteristicClasses)
                                                                                 .Include(x => x.SpecialCategories)
                                                                                 .Include(x => x.StampTemplates)
                                                                                 .Include(x => x.InspectionPlanVersions)
                                                                                 .ThenInclude(x =>
                                                                                                  x.DocumentVersions)
                                                                                 .FirstOrDefault());
                // A CAD command object is created and opened for every document version before any
                // repair pass, because those passes fetch them with Get.
                foreach (var version in ActiveProject.InspectionPlanVersions.SelectMany(i => i.DocumentVersions))
                {
                    var cadCommands = _cadCommandsScoper.Create(version);
                    cadCommands.Open();
                }

                // Subscribers are notified before the repair passes run.
                _eventAggregator.PublishEvent(new ProjectOpenedEvent(ActiveProject));
                // The order matters: splitting shared characteristics first leaves one referenced
                // CAD characteristic and one stamp per characteristic for the later checks; the
                // postfix repair reads the old stamp text before ForceStampTextUpdate rewrites it;
                // FixMissingSortNumbers runs after the split, which gives new copies 9999.
                // FixMissingPostfixOfDuplicatedCharacteristics and FixMissingSortNumbers have no
                // catch of their own, so an exception from them that reaches this method skips the
                // steps after it.
                FixLegacyProjectsWithSharedCharacteristics();
                CheckAndRepairCharacteristicStampLogic();
                FixLegacyProjectsWithoutStampCompareSourceId();
                FixLegacyProjectsWithoutCharacteristicCompareSourceId();
                FixMissingPostfixOfDuplicatedCharacteristics();
                FixBadCadCharacteristics();
                ForceStampTextUpdate();
                FixMissingSortNumbers();
                _characteristicLogic.RepairCharSource(ActiveProject);
                _characteristicLogic.RepairAdjustStampCompareSourceToChar();
                _characteristicLogic.ResetUsedNumbersForProject(ActiveProject);
            }
            catch (Exception e)
            {
                _dialogService.ShowExceptionDialog(e);
            }
            return ActiveProject;
        }

        /// <summary>
        /// Renumbers SortNumber when any characteristic still carries 0 or 9999. All
        /// characteristics, not only those, are grouped by the document version of their first
        /// referenced CAD characteristic and numbered from 1 in CharacteristicNumber order.
        /// </summary>
        private void FixMissingSortNumbers()
        {
            _databaseContextProxy.ExecuteDbOperation(context =>
            {
                if (context.Characteristics.Any(c => c.SortNumber == "0" || c.SortNumber == "9999"))
                {
                    foreach (var charGroup in context.Characteristics.Include(c => c.ReferencedCadCharacteristics)
                                                 .OrderBy(c => c.CharacteristicNumber)
                                                 .ToList()
                                                 .GroupBy(c => c.ReferencedCadCharacteristics
                                                               .FirstOrDefault()?.VersionId))
                    {
                        // Characteristics without a referenced CAD characteristic form the null
                        // group and keep their sort number.
                        if (charGroup.Key.HasValue)
                        {
                            // Example: characteristics numbered 3, 1 and 2 in one version are
                            // visited as 1, 2, 3 and get sort numbers 1, 2 and 3 in that order.
                            var sortNumber = 1;
                            foreach (var item in charGroup)
                            {
                                item.SortNumber = $"{sortNumber++}";
                            }
                        }
                    }
                    context.SaveChanges();
                }
            });
        }

        /// <summary>
        /// Fills a missing compare source on the stamp of custom-source copies: for each
        /// non-deleted characteristic with the CustomSource flag, without Rebuilded, with a
        /// SourceId and without a compare source on its first stamp, the stamp takes the value
        /// GetValidOrDefaultCompareSourceId gives for the source characteristic's stamp.
        /// </summary>
        private void FixLegacyProjectsWithoutStampCompareSourceId()
        {
            _databaseContextProxy.ExecuteDbOperation(context =>
            {
                try
                {
                    // AsEnumerable loads the characteristics with their stamps and source stamps,
                    // so the flag and Guid checks run in memory rather than in the database query.
                    var characteristics = context.Characteristics.Include(c => c.Stamps).Include(c => c.Source).ThenInclude(s => s.Stamps).AsEnumerable().Where(c =>
                            !c.Deleted &&
                            c.SourceType.HasFlag(CharacteristicSourceTypeFlag.CustomSource) &&
                            !c.SourceType.HasFlag(CharacteristicSourceTypeFlag.Rebuilded) &&
                            (c.Stamps.FirstOrDefault()?.CompareSourceId).IsNullOrEmptyGuid() &&
                            !c.SourceId.IsNullOrEmptyGuid())
                       .ToList();
                    // Nothing is logged or saved when no characteristic qualifies.
                    if (!characteristics.Any()) return;
                    _logger.Debug($"Found {characteristics.Count} compared characteristics using SourceId");
                    foreach (var c in characteristics)
                    {
                        // Single requires exactly one stamp on both characteristic and source;
                        // otherwise it throws, the catch logs a warning and SaveChanges is skipped
                        // for the whole batch.
                        c.Stamps.Single().CompareSourceId = c.Source.Stamps.Single().GetValidOrDefaultCompareSourceId();
                    }
                    context.SaveChanges();
                }
                catch (Exception e)
                {
                    _logger.Warn(e, $"Failed to repair old formatted DB without stamp compareSourceId");
                }
            });
        }

        /// <summary>
        /// Consistency check that writes each violation to the error log and changes nothing. It
        /// first compares the counts of non-deleted characteristics, stamps, non-deleted referenced
        /// CAD characteristics and referenced CAD stamps and stops at the first mismatch; then, per
        /// characteristic, it checks that compare ids are set in pairs and that the compare-source
        /// chain reaches its root.
        /// </summary>
        private void CheckIntegrity()
        {
            try
            {
                var chars = _databaseContextProxy
                            .ExecuteDbFunc(context =>
                                          context.Characteristics.Where(c => !c.Deleted).ToList());
                var stamps = _databaseContextProxy
                            .ExecuteDbFunc(context =>
                                          context.Stamps.ToList());

                if (!AssertAndLog(chars.Count == stamps.Count,
                                  $"Number of stamps ({stamps.Count}) does not match number of characteristics ({chars.Count})")) return;

                var refchars = _databaseContextProxy
                                     .ExecuteDbFunc(context =>
                                                        context.ReferencedCadCharacteristics.Where(c => !c.Deleted).ToList());
                var refstmps = _databaseContextProxy
                                     .ExecuteDbFunc(context => context.ReferencedCadStamps.ToList());
                if (!AssertAndLog(refchars.Count == refstmps.Count,
                                  $"Number of referenced cad stamps({refstmps.Count}) does not match number of referenced cad characteristics({refchars.Count})")) return;

                if (!AssertAndLog(refchars.Count == chars.Count,
                                  $"Number of referenced characteristics ({refchars.Count}) does not match number of characteristics ({chars.Count})")) return;

                foreach (var c in chars)
                {
                    AssertAndLog(c.CompareSourceId.IsNullOrEmptyGuid() == c.DirectCompareSourceId.IsNullOrEmptyGuid(), "CompareSourceId and DirectCompareSourceId have to be filled both or none of them");
                    AssertAndLog(c.CompareSourceId.IsNullOrEmptyGuid() == c.Stamps.First().CompareSourceId.IsNullOrEmptyGuid(), "CompareSourceId of stamp and characteristic have to be filled both or none of them");

                    // For a characteristic with a compare source, the root characteristic and root
                    // stamp must both exist and the root's only stamp must be that stamp.
                    if (!c.CompareSourceId.IsNullOrEmptyGuid())
                    {
                        var root = chars.SingleOrDefault(s => s.Id == c.CompareSourceId);

                        var stamp = stamps.SingleOrDefault(s => s.Id == c.Stamps.Single().CompareSourceId);

                        if (!AssertAndLog(root != null, $"Failed to find char root for {c.Id}")) continue;
                        if (!AssertAndLog(stamp != null, $"Failed to find stamp root for {c.Id}")) continue;

                        AssertAndLog(root.Stamps.Single().Id == stamp.Id, "Characteristic and Stamp have to lead to same compare source");

                        // Follows DirectCompareSourceId links until one points at the root.
                        // Example: C has CompareSourceId R and DirectCompareSourceId B, and B has
                        // DirectCompareSourceId R; the first step moves from C to B, the second
                        // finds R and stops with counter 1. An id that matches no characteristic
                        // makes hostCheck null, which counts as an ended chain; a cycle that never
                        // reaches R runs until counter hits 1000.
                        var hostCheck = c;
                        const int breakCounter = 1000;
                        var counter = 0;
                        for (; counter < breakCounter; counter ++ )
                        {
                            if (hostCheck?.DirectCompareSourceId == c.CompareSourceId) break;
                            if ((hostCheck?.DirectCompareSourceId).IsNullOrEmptyGuid())
                            {
                                AssertAndLog(false, "CompareSource chain ended before CompareSource matches DirectCompareSource");
                                break;
                            }
                            hostCheck = chars.SingleOrDefault(s => s.Id == hostCheck?.DirectCompareSourceId);
                        }

                        // Reaching 1000 steps is reported as a loop; the outer loop still goes on
                        // to the next characteristic.
                        AssertAndLog(!(counter == breakCounter), "CompareSource chain contains some loop");
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, "Project integrity check failed");
            }
        }

        /// <summary>
        /// Returns the condition unchanged and logs the message as an error when it is false, so
        /// one call both reports and lets the caller return or continue.
        /// </summary>
        private bool AssertAndLog(bool condition, string message)
        {
            if (condition) return true;

            _logger.Error(message);
            return false;
        }

        /// <summary>
        /// Restores the postfix of duplicated characteristics that kept their source's
        /// characteristic number but have no postfix; the postfix is taken from the stamp text,
        /// from its last dot to the end. Characteristics with other than one stamp, or whose stamp
        /// text has no dot, stay unchanged.
        /// </summary>
        private void FixMissingPostfixOfDuplicatedCharacteristics()
        {
            _databaseContextProxy.ExecuteDbOperation(context =>
            {
                var chars = context.Characteristics.Include(x => x.Source)
                                   .Include(x => x.Stamps).ThenInclude(x => x.ReferencedCadStamps).WhereNotNull().Where(x => x.Source != null &&
                                                      !x.SourceId.IsNullOrEmptyGuid() &&
                                                      x.SourceType.HasFlag(CharacteristicSourceTypeFlag.Duplicated) &&
                                                      x.CharacteristicNumber == x.Source.CharacteristicNumber &&
                                                      string.IsNullOrEmpty(x.Postfix)).ToList();
                foreach (var c in chars)
                {
                    if (c.Stamps.Count != 1) continue;

                    var text = c.Stamps.First().Text;

                    // Example: stamp text 12.2 has its last dot at index 2, so Substring(2, 2)
                    // gives .2, dot included, as postfix.
                    var lastIndex = text.LastIndexOf('.');
                    if (lastIndex > -1)
                    {
                        c.Postfix = text.Substring(lastIndex, text.Length - lastIndex);
                    }
                }
                context.SaveChanges();
            });
        }

        /// <summary>
        /// Fills missing characteristic compare ids from the stamp compare links: every stamp whose
        /// CompareSourceId equals the value GetValidOrDefaultCompareSourceId gives for another
        /// stamp is paired with that source stamp.
        /// </summary>
        private void FixLegacyProjectsWithoutCharacteristicCompareSourceId()
        {
            _databaseContextProxy.ExecuteDbOperation(context =>
            {
                try
                {
                    // The outer sequence is already in memory, so the join runs in memory over
                    // both stamp sets with their characteristics.
                    var joins = from source in context.Stamps.Include(s => s.Characteristic).AsEnumerable()
                                join target in context.Stamps.Include(s => s.Characteristic)
                                    on source.GetValidOrDefaultCompareSourceId() equals target.CompareSourceId
                                select new { Source = source, Target = target };

                    foreach (var stampJoin in joins.ToList())
                    {
                        // Targets without a characteristic are skipped by the ?? false. This fill
                        // must come before the next one: when both ids are empty,
                        // DirectCompareSourceId copies the CompareSourceId just taken from the
                        // source, so both become G when the source characteristic yields G.
                        if (stampJoin.Target.Characteristic?.CompareSourceId.IsNullOrEmptyGuid() ?? false)
                        {
                            stampJoin.Target.Characteristic.CompareSourceId =
                                stampJoin.Source.Characteristic.GetValidOrDefaultCompareSourceId();
                        }
                        if (stampJoin.Target.Characteristic?.DirectCompareSourceId.IsNullOrEmptyGuid() ?? false)
                        {
                            stampJoin.Target.Characteristic.DirectCompareSourceId =
                                stampJoin.Target.Characteristic.CompareSourceId;
                        }
                    }
                    context.SaveChanges();
                }
                catch (Exception e)
                {
                    _logger.Error(e, "Failed to repair missing CompareSourceIds of characteristics");
                }
            });
         }

        /// <summary>
        /// Splits characteristics that are referenced by more than one CAD characteristic into one
        /// characteristic per referenced CAD characteristic, each with one stamp and one inspection
        /// plan version link. The part earliest by InspectionPlanVersionLogic.Comparer keeps the
        /// original; the others become new characteristics linked to it through compare ids.
        /// Referenced CAD characteristics without a stamp in their version are removed. The
        /// database is saved first, then the CAD documents receive the new ids and deletions;
        /// failures are logged as a warning.
        /// </summary>
        private void FixLegacyProjectsWithSharedCharacteristics()
        {
            try
            {
                // Only non-deleted characteristics with more than one referenced CAD
                // characteristic are loaded, together with the stamp, version and class data the
                // split needs.
                var sharedCharacteristics = _databaseContextProxy.ExecuteDbFunc(context =>
                                                context.Characteristics.Include(x => x.Source)
                                                       .ThenInclude(x => x.Stamps).ThenInclude(x => x.ReferencedCadStamps)
                                                       .Include(characteristic => characteristic.Class)
                                                       .ThenInclude(clas => clas.LocalizedProperties)
                                                       .Include(c => c.Stamps).ThenInclude(s => s.ReferencedCadStamps)
                                                       .Include(c => c.LocalizedProperties)
                                                       .Include(c => c.Stamps).ThenInclude(stamp => stamp.ReferencedCadStamps).ThenInclude(r => r.Version).ThenInclude(v => v.InspectionPlanVersion)
                                                       .Include(c => c.Stamps).ThenInclude(stamp => stamp.ReferencedCadStamps).ThenInclude(r => r.Version)
                                                       .Include(c => c.CharacteristicInspectionPlanVersions)
                                                       .Include(c => c.ReferencedCadCharacteristics).Where(c => !c.Deleted && c.ReferencedCadCharacteristics.Count > 1)
                                                       .ToList());
                var documentVersions = _databaseContextProxy.ExecuteDbFunc(context =>
                                                context.DocumentVersions.ToList());
                List<Characteristic> newCharacteristics = new List<Characteristic>();
                if (sharedCharacteristics.Any())
                {
                    _logger.Debug($"Found {sharedCharacteristics.Count} shared characteristics that have to be splitted");
                }
                List<ReferencedCadCharacteristic> refCadCharacteristicsToRemove = new List<ReferencedCadCharacteristic>();
                foreach (var c in sharedCharacteristics)
                {
                    // Each stamp contributes its first referenced CAD stamp, and the one whose
                    // inspection plan version sorts first by the comparer marks the part that
                    // keeps the original; a stamp without referenced CAD stamps makes First throw
                    // and ends the whole repair in the catch.
                    var firstreferencedCadStamp = c.Stamps.Select(s => s.ReferencedCadStamps.First()).OrderBy(s => s.Version.InspectionPlanVersion, InspectionPlanVersionLogic.Comparer).First();

                    _logger.Debug($"Splitting characteristic {c.CharacteristicNumber} ({c.OriginalCadText}) with {c.ReferencedCadCharacteristics.Count} referenced CadCharacteristics");

                    // The loop replaces c.ReferencedCadCharacteristics and c.Stamps when the
                    // original is reused, so it iterates the copies taken here.
                    var referencedCadCharacteristicCache = c.ReferencedCadCharacteristics.ToList();
                    var stampCache = c.Stamps.ToList();
                    foreach (var referencedCadCharacteristic in referencedCadCharacteristicCache)
                    {
                        // First throws when a referenced CAD characteristic names an unknown
                        // document version, which also ends the repair.
                        var inspectionPlanVersionId = documentVersions
                                                       .First(v => v.Id == referencedCadCharacteristic.VersionId)
                                                       .InspectionPlanVersionId;

                        // The matching stamp is the one whose referenced CAD stamps all lie in the
                        // same document version as this referenced CAD characteristic.
                        var stamp = stampCache.FirstOrDefault(s => s.ReferencedCadStamps.All(refStamp => refStamp.VersionId == referencedCadCharacteristic.VersionId));
                        if (stamp == null)
                        {
                            // no stamp -> remove refCadChar
                            refCadCharacteristicsToRemove.Add(referencedCadCharacteristic);
                            // A referenced CAD characteristic whose version has no stamp gets no
                            // characteristic and is queued for removal from database and CAD.
                            continue;
                        }

                        // A stamp outside the first part that has no compare source is linked to
                        // the stamp of the first part.
                        if (stamp.CompareSourceId.IsNullOrEmptyGuid() && stamp.ReferencedCadStamps.First().Id != firstreferencedCadStamp.Id)
                        {
                            stamp.CompareSourceId = firstreferencedCadStamp.StampId;
                        }

                        Characteristic matchingCharacteristic;
                        if (stamp.ReferencedCadStamps.First().Id == firstreferencedCadStamp.Id)
                        {
                            // For the part that keeps the original, a custom-source copy turns its
                            // SourceId into both compare ids and clears SourceId.
                            if (c.SourceType.HasFlag(CharacteristicSourceTypeFlag.CustomSource) && !c.SourceId.IsNullOrEmptyGuid())
                            {
                                c.CompareSourceId = c.SourceId;
                                c.DirectCompareSourceId = c.SourceId;
                                c.SourceId = default(Guid?);
                            }
                            matchingCharacteristic = c;
                        }
                        else
                        {
                            // create new characteristic and assign stamp
                            matchingCharacteristic = CreateCharacteristicFromSource(c);
                            // Each further part becomes a copy with a fresh Id; CompareSourceId
                            // points to the original's compare root and DirectCompareSourceId to
                            // the previous copy with the same number, or to the original. Example:
                            // c shared by versions A, B and C, with A first: A keeps c, B's copy
                            // gets c.Id and C's copy gets the Id of B's copy, when B comes before
                            // C in referencedCadCharacteristicCache.
                            matchingCharacteristic.Id = Guid.NewGuid();
                            matchingCharacteristic.CompareSourceId = c.GetValidOrDefaultCompareSourceId();
                            var previousChar = newCharacteristics.LastOrDefault(x => x.CharacteristicNumber == c.CharacteristicNumber) ?? c;
                            matchingCharacteristic.DirectCompareSourceId = previousChar.Id;
                            newCharacteristics.Add(matchingCharacteristic);
                        }
                        // Original and copies alike end up with exactly this referenced CAD
                        // characteristic, this stamp and one link to the inspection plan version
                        // of its document version.
                        matchingCharacteristic.ReferencedCadCharacteristics = new List<ReferencedCadCharacteristic>() { referencedCadCharacteristic };
                        matchingCharacteristic.Stamps = new List<Stamp>() { stamp };
                        matchingCharacteristic.CharacteristicInspectionPlanVersions = new List<CharacteristicInspectionPlanVersion>()
                                                                                      {
                                                                                          new CharacteristicInspectionPlanVersion()
                                                                                          {
                                                                                              InspectionPlanVersionId = inspectionPlanVersionId
                                                                                          }
                                                                                            };
                    }
                }

                // Copies are added and orphaned referenced CAD characteristics removed in one
                // save, skipped when both lists are empty.
                if (newCharacteristics.Any() || refCadCharacteristicsToRemove.Any())
                {
                    _databaseContextProxy.ExecuteDbOperation(context =>
                                                             {
                                                                 context.AddRange(newCharacteristics);
                                                                 context.RemoveRange(refCadCharacteristicsToRemove);
                                                                 context.SaveChanges();
                                                             });
                }

                // After saving, the referenced CAD characteristic and stamp of each copy are
                // pointed at it, and its handle is paired with the new Id for the CAD document of
                // its version.
                var newCharacteristicsByVersion = new List<Tuple<Guid, CadCharacteristic>>();
                foreach (var newChar in newCharacteristics)
                {
                    var refCadChar = newChar.ReferencedCadCharacteristics.First();
                    var cadstamp = newChar.Stamps.First();
                    refCadChar.Characteristic = newChar;
                    cadstamp.Characteristic = newChar;
                    refCadChar.CharacteristicId = newChar.Id;
                    cadstamp.CharacteristicId = newChar.Id;
                    newCharacteristicsByVersion.Add(new Tuple<Guid, CadCharacteristic>(refCadChar.VersionId, new CadCharacteristic
                                                                          {
                                                                              Handle = refCadChar.Handle,
                                                                              Guid = refCadChar.CharacteristicId
                                                                          }));
                }

                // Each document version with new ids or removed handles gets one update through
                // its CAD command object; versions with neither are not touched.
                foreach (var version in documentVersions)
                {
                    var cadChars = newCharacteristicsByVersion
                                   .Where(c => c.Item1 == version.Id)
                                   .Select(v => v.Item2)
                                   .ToList();
                    var removeCadChars = refCadCharacteristicsToRemove
                                         .Where(c => c.VersionId == version.Id)
                                         .Select(c => c.Handle)
                                         .ToList();
                    if (cadChars.Any() || removeCadChars.Any())
                    {
                        var cadCommands = _cadCommandsScoper.Get(version);
                        cadCommands.ModifyCadCharacteristics(cadChars);
                        cadCommands.DeleteCharacteristics(removeCadChars);
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Warn("Failed to repair old formated DB with shared characteristics: " + e?.ToString());
            }
        }

        /// <summary>
        /// The new value itself is not used; ForceStampTextUpdate reads the setting again.
        /// </summary>
        private void OnMinStampNumberDigitsChanged(object sender, int newValue)
        {
            if (ActiveProject != null)
            {
                ForceStampTextUpdate();
            }
        }

        /// <summary>
        /// Recomputes each stamp's text from its characteristic with StampNumberFull and the
        /// configured minimum digits, using an empty text for a stamp without characteristic. Per
        /// document version, only CAD stamps whose caption differs are sent to CAD, matched by the
        /// handle of the stamp's first referenced CAD stamp; all new texts are then saved. Failures
        /// are logged, not thrown.
        /// </summary>
        private void ForceStampTextUpdate()
        {
            try
            {
                // Stamps and document versions are loaded in one call and deconstructed from the
                // tuple.
                var (stamps, documentVersions) = _databaseContextProxy.ExecuteDbFunc(context =>
                    new Tuple<List<Stamp>, List<DocumentVersion>>(
                        context.Stamps.Include(c => c.ReferencedCadStamps)
                               .Include(c => c.Characteristic).ThenInclude(c => c.ReferencedCadCharacteristics)
                               .Include(s => s.ReferencedCadStamps).ThenInclude(r => r.Version)
                               .ToList(),
                        context.DocumentVersions.ToList()));
                foreach (var version in documentVersions)
                {
                    // A stamp referenced in several versions is visited once per version, and its
                    // text is recomputed each time.
                    var changedStamps = stamps.Where(s =>
                        s.ReferencedCadStamps.Any(c => c.VersionId == version.Id));
                    var cadCommands = _cadCommandsScoper.Get(version);
                    var cadStamps = new List<CadStamp>();
                    // The CAD stamps of the version are read once and searched by handle for each
                    // stamp.
                    var cadCommandsStamps = cadCommands.GetCadStamps();
                    foreach (var stamp in changedStamps)
                    {
                        var characteristic = stamp.Characteristic;
                        stamp.Text = characteristic?.StampNumberFull(_settingsManager.Settings.MinimumStampNumberDigits.Value) ?? "";
                        var refStamp = stamp.ReferencedCadStamps.FirstOrDefault();
                        if (refStamp != null)
                        {
                            var cadStamp = cadCommandsStamps.FirstOrDefault(s =>
                                s.Handle.Equals(refStamp.Handle));
                            // Only captions that differ are collected, so an unchanged drawing
                            // gets no ModifyCadStamps call.
                            if (cadStamp != null && !cadStamp.Caption.Equals(stamp.Text))
                            {
                                cadStamps.Add(new CadStamp
                                              {
                                                  Handle = refStamp.Handle,
                                                  Caption = stamp.Text
                                              });
                            }
                        }
                    }
                    if (cadStamps.Any())
                    {
                        cadCommands.ModifyCadStamps(cadStamps);
                    }
                }

                // SaveChanges goes through ExecuteDbFunc because it returns the number of written
                // rows.
                _databaseContextProxy.ExecuteDbFunc(context => context.SaveChanges());
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed to update stamp texts");
            }
        }

        /// <summary>
        /// Reconciles the database with the CAD documents in three stages. Characteristics whose
        /// referenced CAD stamp handle is missing from the drawing of its version are deleted
        /// through ICharacteristicLogic. Count mismatches are only logged as warnings. Referenced
        /// CAD stamps no loaded stamp uses are deleted from CAD and database, after which every
        /// version's remaining CAD stamps are sent back with handle and stamp Id.
        /// </summary>
        private void CheckAndRepairCharacteristicStampLogic()
        {
            try
            {
                var documentVersions = _databaseContextProxy.ExecuteDbFunc(context => context.DocumentVersions);
                _logger.Debug($"Project contains {documentVersions.Count()} document versions. Investigating validity...");
                foreach (var version in documentVersions)
                {
                    var cadCommands = _cadCommandsScoper.Get(version);
                    var cadStamps = cadCommands.GetCadStamps();
                    var orphanedCadStamps =
                        _databaseContextProxy.ExecuteDbFunc(context => context.ReferencedCadStamps
                                                                .Include(c => c.Stamp).ThenInclude(s => s.Characteristic).AsEnumerable()
                                                                .Where(rcs => rcs.VersionId == version.Id && cadStamps.All(cs => cs.Handle != rcs.Handle)).ToList());
                    if (orphanedCadStamps.Any())
                    {
                        var charsWithoutStamps = orphanedCadStamps
                                                 .Select(rc => rc.Stamp.Characteristic)
                                                 .ToList();
                        // Only characteristics that ICharacteristicLogic.Get returns for this
                        // version are passed to Delete.
                        var charsToRemove = _characteristicLogic.Get(version)
                                                               .Where(c => charsWithoutStamps.Contains(c))
                                                               .ToList();

                        _characteristicLogic.Delete(charsToRemove, version, false);
                    }
                }

                var chars = _databaseContextProxy.ExecuteDbFunc(context =>
                            context.Characteristics.Include(c => c.ReferencedCadCharacteristics)
                               .ThenInclude(r => r.Version)
                               .Include(c => c.Stamps)
                               .ThenInclude(s => s.ReferencedCadStamps)
                               .ThenInclude(r => r.Version)
                               .Include(c => c.ReferencedCadCharacteristics)
                               .ThenInclude(r => r.Version)
                               .Where(c => !c.Deleted)
                               .ToList());
                var stamps = _databaseContextProxy.ExecuteDbFunc(context =>
                    context.Stamps.Include(c => c.ReferencedCadStamps)
                           .ThenInclude(r => r.Version).ToList());

                _logger.Debug($"Project contains {chars.Count} characteristics");
                _logger.Debug($"Project contains {stamps.Count} stamps");
                if (chars.Count != stamps.Count)
                {
                    _logger.Warn($"Number of characteristics ({chars.Count}) and stamps ({stamps.Count}) do not match");
                }

                // This and the next two checks count characteristics or stamps without exactly one
                // link; they log warnings and repair nothing.
                var charsWithMoreOrLess1Stamp = chars.Where(c => c.Stamps.Count != 1).ToList();
                if (charsWithMoreOrLess1Stamp.Any())
                {
                    _logger.Warn($"{charsWithMoreOrLess1Stamp.Count} characteristics have more or less than 1 stamp");
                }

                var charsWithMoreOrLess1RefCadCharacteristic = chars.Where(c => c.ReferencedCadCharacteristics.Count != 1).ToList();
                if (charsWithMoreOrLess1RefCadCharacteristic.Any())
                {
                    _logger.Warn($"{charsWithMoreOrLess1RefCadCharacteristic.Count} characteristics have more or less than 1 referencedCadCharacteristics");
                }

                var stampsWithMoreOrLess1RefCadStamp = stamps.Where(c => c.ReferencedCadStamps.Count != 1).ToList();
                if (stampsWithMoreOrLess1RefCadStamp.Any())
                {
                    _logger.Warn($"{stampsWithMoreOrLess1RefCadStamp.Count} stamps have more or less than 1 referencedCadStamps");
                }

                // Every referenced CAD stamp in the database that is not among those of the loaded
                // stamps counts as unreferenced.
                var relevantCadStamps = stamps.SelectMany(c => c.ReferencedCadStamps);
                var unreferencedCadStamps = _databaseContextProxy.ExecuteDbFunc(context =>
                                                                                    context.ReferencedCadStamps.AsEnumerable().Except(relevantCadStamps).ToList());
                if (unreferencedCadStamps.Any())
                {
                    _logger.Warn($"{unreferencedCadStamps.Count} referenced cad stamps are not used by any stamp");
                    var versions = _databaseContextProxy.ExecuteDbFunc(context => context.DocumentVersions.ToList());
                    foreach (var version in versions)
                    {
                        var cadStampHandles = unreferencedCadStamps
                                              .Where(cc => cc.VersionId == version.Id)
                                              .Select(cc => cc.Handle)
                                              .ToList();
                        // The CAD side is called for every version, also with an empty handle
                        // list.
                        _cadCommandsScoper.Get(version).DeleteCharacteristicStamps(cadStampHandles);
                    }
                    // Database removal follows the CAD deletion of the same handles.
                    _databaseContextProxy.ExecuteDbOperation(context =>
                    {
                        context.RemoveRange(unreferencedCadStamps);
                        context.SaveChanges();
                    });

                    // After the cleanup, each version's referenced CAD stamps are written back to
                    // CAD with their stamp Id as Guid.
                    foreach (var version in versions)
                    {
                        var cadCommands = _cadCommandsScoper.Get(version);
                        var cadStamps = relevantCadStamps
                                        .Where(cc => cc.VersionId == version.Id)
                                        .Select(cc => new CadStamp()
                                                      {
                                                          Handle = cc.Handle,
                                                          Guid = cc.Stamp.Id
                                                      })
                                        .ToList();
                        cadCommands.ModifyCadStamps(cadStamps);
                    }
                }

                _databaseContextProxy.ExecuteDbOperation(context => context.SaveChanges());
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed to check and/or repair project validity");
            }
        }

        /// <summary>
        /// Makes the CAD characteristics agree with the database: per document version, a CAD
        /// characteristic whose handle is stored but whose Guid differs from the stored
        /// CharacteristicId gets the stored value. Handles unknown to the database are left alone.
        /// When anything changed, the full CAD list, not only the corrected entries, is sent back.
        /// Errors are logged.
        /// </summary>
        public void FixBadCadCharacteristics()
        {
            try
            {
                var cadCharacteristicsInDb = _databaseContextProxy.ExecuteDbFunc(context =>
                                             context.ReferencedCadCharacteristics
                                                    .Include(r => r.Version)
                                                    .Where(c => !c.Deleted).AsEnumerable()
                                                    .GroupBy(x => x.Version)
                                                    .ToList());
                foreach (var cadCharacteristicsInDbByVersion in cadCharacteristicsInDb)
                {
                    var cadCommands = _cadCommandsScoper.Get(cadCharacteristicsInDbByVersion.Key);
                    var cadCharacteristics = cadCommands.GetCadCharacteristics();
                    // ToDictionary throws when two non-deleted referenced CAD characteristics of
                    // one version share a handle, which ends the pass through the catch. Example:
                    // the database maps h1 to G1 and CAD h1 carries G2, so the CAD entry is set to
                    // G1.
                    var cadCharacteristicsDb = cadCharacteristicsInDbByVersion.ToDictionary(rc => rc.Handle, rc => rc.CharacteristicId);
                    var cadCharacteristicsToFix = cadCharacteristics
                                                 .Where(c => cadCharacteristicsDb.TryGetValue(c.Handle, out var foundGuidFromDb) && c.Guid != foundGuidFromDb).ToList();
                    if (cadCharacteristicsToFix.Any())
                    {
                        foreach (var c in cadCharacteristicsToFix)
                        {
                            c.Guid = cadCharacteristicsDb[c.Handle];
                        }

                        cadCommands.ModifyCadCharacteristics(cadCharacteristics);
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, "FixBadCadCharacteristics: Couldn't validate or fix bad charId in cadCharacteristic");
            }
        }

        /// <summary>
        /// Copies title, description, custom properties and the three tolerance table and column
        /// pairs of the given project onto the stored project with the same Id. Null or untitled
        /// projects are ignored. ProjectUpdatedEvent is published only when TryExecuteDbOperation
        /// reports true; the operation returns false when no stored project has that Id.
        /// ActiveProject is not changed and exceptions are shown in a dialog.
        /// </summary>
        public void Update(Project project)
        {
            _logger.Trace("Update: " + project?.Title);
            if (project == null)
            {
                return;
            }
            if (string.IsNullOrEmpty(project.Title))
            {
                return;
            }
            try
            {
                if (_databaseContextProxy.TryExecuteDbOperation(context =>
                {
                    var projectToUpdate = context.Projects.FirstOrDefault(p => p.Id == project.Id);
                    if (projectToUpdate != null)
                    {
                        projectToUpdate.Title = project.Title;
                        projectToUpdate.Description = project.Description;
                        projectToUpdate.CustomProperties = project.CustomProperties;
                        projectToUpdate.AngleTable = project.AngleTable;
                        projectToUpdate.AngleColumn = project.AngleColumn;
                        projectToUpdate.LengthTable = project.LengthTable;
                        projectToUpdate.LengthColumn = project.LengthColumn;
                        projectToUpdate.RoundnessTable = project.RoundnessTable;
                        projectToUpdate.RoundnessColumn = project.RoundnessColumn;
                        context.SaveChanges();
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }))
                {
                    var pue = new ProjectUpdatedEvent(project);
                    _eventAggregator.PublishEvent(pue);
                }
            }
            catch (Exception e)
            {
                _dialogService.ShowExceptionDialog(e);
            }
        }

        /// <summary>
        /// ActiveProject is cleared first, so handlers see it as null while the event carries the
        /// closed project; CAD command objects are dropped before the event, and the database is
        /// closed only after it, so it is still open while handlers run. Exceptions are shown, not
        /// thrown.
        /// </summary>
        public void Close()
        {
            if (ActiveProject == null)
            {
                return;
            }
            _logger.Info("Close: " + ActiveProject?.Title);
            try
            {
                var closedProject = ActiveProject;
                ActiveProject = null;
                _cadCommandsScoper.Clear();
                _eventAggregator.PublishEvent(new ProjectClosedEvent(closedProject));
                _databaseLoader.CloseDatabase();
            }
            catch (Exception e)
            {
                _dialogService.ShowExceptionDialog(e);
            }
        }

        /// <summary>
        /// Returns null when the loader has no temp file path, even if ActiveProject is set;
        /// otherwise returns ActiveProject, which may itself be null.
        /// </summary>
        public Project GetActive()
        {
            _logger.Trace("GetActive");
            if (string.IsNullOrWhiteSpace(_databaseLoader.TempFilePath))
            {
                return null;
            }
            return ActiveProject;
        }

        /// <summary>
        /// Writes CAD and database state through UpdateDatabase, then lets the loader save to
        /// filePath. A null project or blank path does nothing; exceptions reach the caller, and
        /// the event is published only when requested and after saving.
        /// </summary>
        public void Save(Project project, string filePath, bool publishEvents = true)
        {
            _logger.Info("Save: " + project?.Title + " -> " + filePath);
            if (project == null || string.IsNullOrWhiteSpace(filePath))
            {
                return;
            }
            UpdateDatabase(project);
            _databaseLoader.SaveDatabase(filePath);
            if (publishEvents)
            {
                var pse = new ProjectSavedEvent(project);
                _eventAggregator.PublishEvent(pse);
            }
        }

        /// <summary>
        /// Saves the CAD document of every document version of the project's inspection plan
        /// versions, then writes the executing assembly's file version into the project's
        /// CustomProperties and compacts the database with VACUUM before SaveChanges.
        /// </summary>
        private void UpdateDatabase(Project project)
        {
            foreach (var version in _databaseContextProxy.ExecuteDbFunc(context => context.InspectionPlanVersions
                                                                                          .Include(ipv => ipv.DocumentVersions)
                                                                                          .Where(inspectionPlanVersion => inspectionPlanVersion.ProjectId == project.Id)
                                                                                          .SelectMany(inspectionPlanVersion => inspectionPlanVersion.DocumentVersions)
                                                                                          .ToList())
                                                         .Where(dv => dv != null))
            {
                _cadCommandsScoper.Get(version).Save();
            }
            _databaseContextProxy.ExecuteDbOperation(context =>
                                                     {
                                                         var mcad =
                                                             FileVersionInfo.GetVersionInfo(
                                                                                            Assembly.GetExecutingAssembly().Location)
                                                                            .FileVersion;
                                                         // Single requires exactly one project in the
                                                         // database. CustomProperties is overwritten with the
                                                         // version string on each save, replacing what Update
                                                         // stored.
                                                         context.Projects.Single().CustomProperties = mcad;
                                                         context.Database.ExecuteSqlCommand("VACUUM;");
                                                         context.SaveChanges();
                                                     });
        }

        /// <summary>
        /// Only the null check uses the project; the loader writes its current database as a
        /// template to filePath.
        /// </summary>
        public void SaveAsTemplate(Project project, string filePath)
        {
            _logger.Info("SaveAsTemplate: " + filePath);
            if (project == null || string.IsNullOrWhiteSpace(filePath))
            {
                return;
            }
            _databaseLoader.SaveDatabaseAsTemplate(filePath);
        }

        /// <summary>
        /// Creates a backup of the active project after writing CAD and database state; does
        /// nothing without an active project. The finally publishes the finish event even when
        /// writing or backup throws, so progress start and finish stay paired while the exception
        /// still propagates.
        /// </summary>
        public void CreateBackup(string projectName)
        {
            if (ActiveProject == null) return;
            _logger.Info("Create project backup");
            _eventAggregator.PublishEvent(new ProgramProgressStartEvent("Progress_CreateBackup"));
            try
            {
                UpdateDatabase(ActiveProject);
                _databaseLoader.BackupDatabase(projectName);
            }
            finally
            {
                _eventAggregator.PublishEvent(new ProgramProgressFinishedEvent(string.Empty));
            }
        }

        /// <summary>
        /// Copies the six default tolerance table and column settings onto the project; a null
        /// project is ignored and errors are shown in a dialog without stopping the caller.
        /// </summary>
        private void SetToleranceTablesFromSettings(Project project)
        {
            _logger.Trace("SetToleranceTablesFromSettings");
            if (project == null)
            {
                return;
            }
            try
            {
                project.LengthTable =
                    _settingsManager.Settings.DefaultLengthToleranceTable;
                project.LengthColumn =
                    _settingsManager.Settings.DefaultLengthToleranceTableColumn;
                project.RoundnessTable =
                    _settingsManager.Settings.DefaultRoundnessToleranceTable;
                project.RoundnessColumn =
                    _settingsManager.Settings.DefaultRoundnessToleranceTableColumn;
                project.AngleTable = _settingsManager.Settings.DefaultAngleToleranceTable;
                project.AngleColumn =
                    _settingsManager.Settings.DefaultAngleToleranceTableColumn;
            }
            catch (Exception e)
            {
                _dialogService.ShowExceptionDialog(e);
            }
        }

        /// <summary>
        /// Adds classes, tags, special categories and stamp templates from master data to the
        /// context; an error is shown and swallowed, so Create still saves the project.
        /// </summary>
        private void AddMasterDataToProject(Telvatec.Syretia.Data.DatabaseContext.DatabaseContext context,
                                            Project                         project)
        {
            _logger.Trace("AddMasterDataToProject");
            try
            {
                AddCharacteristicClasses(context, project);
                AddCharacteristicTags(context, project);
                AddSpecialCategoriesWithStampTemplates(context, project);
            }
            catch (Exception e)
            {
                _dialogService.ShowExceptionDialog(e);
            }
        }

        /// <summary>
        /// The context overloads set only ProjectId and add the items to the context sets; they are
        /// stored by the caller's SaveChanges.
        /// </summary>
        private void AddCharacteristicClasses(Telvatec.Syretia.Data.DatabaseContext.DatabaseContext context,
                                              Project                         project)
        {
            _logger.Trace("AddCharacteristicClasses");
            var characteristicClasses = _masterData.LoadCharacteristicClasses();
            foreach (var cc in characteristicClasses)
            {
                cc.ProjectId = project.Id;
            }
            context.CharacteristicClasses.AddRange(characteristicClasses);
        }

        private void AddCharacteristicTags(Telvatec.Syretia.Data.DatabaseContext.DatabaseContext context,
                                           Project                         project)
        {
            _logger.Trace("AddCharacteristicTags");
            var characteristicTags = _masterData.LoadCharacteristicTags();
            foreach (var ct in characteristicTags)
            {
                ct.ProjectId = project.Id;
            }
            context.CharacteristicTags.AddRange(characteristicTags);
        }

        private void AddSpecialCategoriesWithStampTemplates(Telvatec.Syretia.Data.DatabaseContext.DatabaseContext context,
                                                            Project                         project)
        {
            _logger.Trace("AddSpecialCategoriesWithStampTemplates");
            var specialCategories = _masterData.LoadSpecialCategories();
            foreach (var sc in specialCategories)
            {
                sc.ProjectId = project.Id;
            }
            context.SpecialCategories.AddRange(specialCategories);
            var stampTemplates = _masterData.LoadStampTemplates();
            foreach (var st in stampTemplates)
            {
                st.ProjectId = project.Id;
            }
            context.StampTemplates.AddRange(stampTemplates);
        }

        /// <summary>
        /// The data-object overloads set both the Project navigation and ProjectId, add each item
        /// to the matching _databaseData collection and replace the project's collection with the
        /// loaded list.
        /// </summary>
        private void AddCharacteristicClasses(Project project)
        {
            var characteristicClasses = _masterData.LoadCharacteristicClasses();
            foreach (var cc in characteristicClasses)
            {
                cc.Project = project;
                cc.ProjectId = project.Id;
                _databaseData.CharacteristicClasses.Add(cc);
            }
            project.CharacteristicClasses = characteristicClasses;
        }

        private void AddCharacteristicTags(Project project)
        {
            _logger.Trace("AddCharacteristicTags");
            var characteristicTags = _masterData.LoadCharacteristicTags();
            foreach (var ct in characteristicTags)
            {
                ct.Project = project;
                ct.ProjectId = project.Id;
                _databaseData.CharacteristicTags.Add(ct);
            }
            project.CharacteristicTags = characteristicTags;
        }

        private void AddSpecialCategoriesWithStampTemplates(Project project)
        {
            _logger.Trace("AddSpecialCategoriesWithStampTemplates");
            var specialCategories = _masterData.LoadSpecialCategories();
            foreach (var sc in specialCategories)
            {
                sc.Project = project;
                sc.ProjectId = project.Id;
                _databaseData.SpecialCategories.Add(sc);
            }
            project.SpecialCategories = specialCategories;
            // Stamp templates are loaded and linked after the special categories, in the same
            // order as in the context overload.
            var stampTemplates = _masterData.LoadStampTemplates();
            foreach (var st in stampTemplates)
            {
                st.Project = project;
                st.ProjectId = project.Id;
                _databaseData.StampTemplates.Add(st);
            }
            project.StampTemplates = stampTemplates;
        }
    }
}
