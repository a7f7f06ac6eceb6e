/*
 * Turns drawing text into inspection characteristics. Each text is parsed by a regex parser
 * against cached master data, and the characteristic creator builds a characteristic from it. The
 * CAD commands for the document version then place a CAD characteristic and a stamp for it,
 * characteristic numbers are reserved, and the result is saved to the database. The single-text
 * Analyze does all of this in one database transaction paired with a CAD transaction. The batch
 * path instead removes duplicate elements, deletes characteristics left without references,
 * creates CAD objects in bulk, sorts stamps by position and numbers them in that order. Master
 * data is cached in fields by LoadMasterData, and special category updates and project close clear
 * it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.Contracts;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataClasses;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.CrossCutting.DataModel.Enums;
using Telvatec.Syretia.CrossCutting.Settings;
using Telvatec.Syretia.Data.DatabaseContext;
using Telvatec.Syretia.Logic.CadCommands.Contract;
using Telvatec.Syretia.Logic.DataClasses;
using Telvatec.Syretia.Logic.Events;
using Telvatec.Syretia.Logic.LicenseChecker.Contract;
using Telvatec.Syretia.Logic.ToleranceTableService.Contract;
using Telvatec.Syretia.Ui.Interactivity.Contract;
using Microsoft.EntityFrameworkCore;
using Point3D = Telvatec.Syretia.CrossCutting.DataClasses.Point3D;

namespace Telvatec.Syretia.Logic.DataAnalyzer
{
    /// <summary>
    /// Subscribes to special category updates and project closing only to drop its master data
    /// cache, so the next analysis reloads it from the database.
    /// </summary>
    public class DataAnalyzer : IDataAnalyzer, ISubscriber<SpecialCategoriesUpdatedEvent>, ISubscriber<ProjectClosedEvent>
    {
        #region private fields

        /// <summary>
        /// Builds the Characteristic entity from a parsed regex result plus the cached classes,
        /// tags, special categories and project.
        /// </summary>
        private readonly ICharacteristicCreator _characteristicCreator;
        /// <summary>
        /// Source of the prefix, postfix and start number given to new characteristics before
        /// numbers are reserved.
        /// </summary>
        private readonly ICharacteristicNumberService _numberService;
        private readonly IEventAggregator _eventAggregator;
        private readonly IDialogService _dialogService;
        private readonly ILocalization _localization;
        private readonly ILicenseChecker _licenseChecker;
        private readonly ILogging _logger;
        private readonly ICharacteristicLogic _characteristicLogic;
        /// <summary>
        /// Hands out the CAD command object for a given document version; every CAD call in this
        /// class goes through it.
        /// </summary>
        private readonly ICadCommandsScoper _cadCommandsScoper;
        /// <summary>
        /// Parses the raw text into a regex characteristic, using _classGroupLookUp and the
        /// stamp-as class; a null result means the text is not recognised.
        /// </summary>
        private readonly IRegexParser _regexParser;
        private readonly ICharacteristicTagLogic _characteristicTagLogic;
        private readonly DatabaseContextProxy _databaseContextProxy;
        private readonly ISettingsManager _settingsManager;

        /// <summary>
        /// Master data cache filled by LoadMasterData for the project in _project; all five fields
        /// are null until the first load and after ClearProjectData.
        /// </summary>
        private ICollection<CharacteristicClass> _classes;
        private ICollection<CharacteristicTag> _characteristicTags;
        /// <summary>
        /// Maps a class FriendlyName to its ClassGroup for the regex parser; built with
        /// ToDictionary, so two classes sharing a FriendlyName make the load throw.
        /// </summary>
        private IDictionary<string, ClassGroup> _classGroupLookUp;
        private ICollection<SpecialCategory> _specialCategories;
        /// <summary>
        /// Project the cache belongs to; LoadMasterData compares its Id with the database project
        /// to decide whether to reload.
        /// </summary>
        private Project _project;
        #endregion

        /// <inheritdoc />
        public DataAnalyzer(ILogging logger,
            ICharacteristicNumberService numberService,
            ICadCommandsScoper cadCommandsScoper,
            IRegexParser regexParser,
            ICharacteristicCreator characteristicCreator,
            IEventAggregator eventAggregator,
            ISettingsManager settingsManager,
            ICharacteristicTagLogic characteristicTagLogic,
            ICharacteristicLogic characteristicLogic,
            DatabaseContextProxy databaseContextProxy,
            IDialogService dialogService,
            ILocalization localization,
            ILicenseChecker licenseChecker,
            IProjectLogic projectLogic)
        {
            // Most dependencies are checked for null here and throw ArgumentNullException at
            // construction.
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _numberService = numberService ?? throw new ArgumentNullException(nameof(numberService));
            _eventAggregator = eventAggregator ?? throw new ArgumentNullException(nameof(eventAggregator));
            this._characteristicTagLogic = characteristicTagLogic ?? throw new ArgumentNullException(nameof(characteristicTagLogic));
            this._characteristicLogic = characteristicLogic ?? throw new ArgumentNullException(nameof(characteristicLogic));
            this._databaseContextProxy = databaseContextProxy;
            this._dialogService = dialogService;
            this._localization = localization;
            this._licenseChecker = licenseChecker ?? throw new ArgumentNullException(nameof(licenseChecker));
            _settingsManager = settingsManager ?? throw new ArgumentNullException(nameof(settingsManager));
            _regexParser = regexParser;
            _characteristicCreator = characteristicCreator;
            this._cadCommandsScoper = cadCommandsScoper;

            // Registers this instance for both ISubscriber event types, so the OnEventHandler
            // methods below are called from now on.
            _eventAggregator.SubscribeEvent(this);
        }

        /// <summary>
        /// Without the professional option, the batch Analyze skips PDF documents entirely.
        /// </summary>
        private bool HasProfessionalOption => _licenseChecker.HasProOption;

        /// <inheritdoc />
        public Characteristic GenCharacteristic(string inputText, CharacteristicClass stampAsClass)
        {
            // Parses text into a characteristic without saving it, creating CAD objects or
            // assigning an Id or number; null when the parser does not recognise the text.
            Characteristic characteristic = null;
            // Loads or refreshes the master data cache first, since the parser and creator below
            // read the cached fields.
            _databaseContextProxy.ExecuteDbOperation(LoadMasterData);
            var regexCharacteristic = _regexParser.GetCharacteristic(inputText, _classGroupLookUp, stampAsClass);
            if (regexCharacteristic != null)
            {
                var special = _settingsManager.SelectedSpecialCategory.Value;
                // A selected special category whose Id is Guid.Empty is treated as no selection
                // and passed on as null.
                if (special?.Id.Equals(Guid.Empty) ?? false)
                {
                    special = null;
                }

                // The last two flags are false for area selection and true for the remaining
                // option, matching the single-text Analyze and differing from the batch path,
                // which passes areaSelection and false.
                characteristic = _characteristicCreator.CreateCharacteristic(regexCharacteristic, _classes,
                    _characteristicTags, _specialCategories, special, _project, stampAsClass, false, true);
            }

            return characteristic;

        }

        /// <inheritdoc />
        public Characteristic Analyze(string inputText, Point3D point, DocumentVersion documentVersion,
            CharacteristicClass stampAsClass)
        {
            // Creates, places, numbers and saves one characteristic for a single text at a point.
            // It publishes a CharacteristicsAddedEvent, or throws when nothing was created.
            _logger.Debug($"Analyze {inputText}");

            if (inputText == null)
            {
                throw new ArgumentNullException(nameof(inputText));
            }

            if (documentVersion == null)
            {
                throw new ArgumentNullException(nameof(documentVersion));
            }

            // The id is stored in the reference rows and used to reserve numbers, so an unsaved
            // version with an empty Guid is rejected up front.
            if (documentVersion.Id == Guid.Empty)
            {
                throw new ArgumentException("documentVersion must have a valid id", nameof(documentVersion));
            }

            var characteristic = _databaseContextProxy.ExecuteDbFunc(context =>
            {
                Characteristic characteristic1;
                // An outer transaction already open on this context blocks the analysis. The user
                // is warned and null is returned, which makes the check after ExecuteDbFunc throw.
                if (context.Database.CurrentTransaction != null)
                {
                    var localizedNotificationMessage = _localization.GetLocalizedStringFromResource(
                        "UIResources",
                        "TransactionAlreadyActive");

                    _dialogService.ShowNotification(localizedNotificationMessage, "Analyze",
                        MessageBoxButtonEnum.Ok, MessageBoxImage.Warning, null, null);
                    return null;
                }

                characteristic1 = null;
                // The database transaction and the CAD transaction on the document are opened
                // together. On any exception, the catch block rolls back and aborts both before
                // rethrowing.
                using (var transaction = context.Database.BeginTransaction())
                {
                    var cadCommands = _cadCommandsScoper.Get(documentVersion);
                    cadCommands.StartTransaction(CancellationToken.None);
                    try
                    {
                        // Master data is loaded through the transaction's own context rather than
                        // through ExecuteDbOperation, so the cache reflects what this transaction
                        // sees.
                        LoadMasterData(context);
                        var regexCharacteristic =
                            _regexParser.GetCharacteristic(inputText, _classGroupLookUp, stampAsClass);
                        // If the text is not recognised, nothing is added and Commit is never
                        // reached. EndTransaction still closes the CAD transaction, and
                        // characteristic1 stays null.
                        if (regexCharacteristic != null)
                        {
                            var special = _settingsManager.SelectedSpecialCategory.Value;
                            if (Equals(special?.Id, Guid.Empty))
                            {
                                special = null;
                            }

                            characteristic1 = _characteristicCreator.CreateCharacteristic(
                                regexCharacteristic, _classes, _characteristicTags, _specialCategories, special,
                                _project, stampAsClass, false, true);
                            // Unlike GenCharacteristic, a parsed text the creator cannot turn into
                            // a characteristic is an error here. The FormatException triggers the
                            // rollback below.
                            if (characteristic1 == null)
                            {
                                throw new FormatException("Text is not valid for Characteristic");
                            }

                            characteristic1.Id = Guid.NewGuid();
                            characteristic1.Prefix = _numberService.Prefix;
                            characteristic1.Postfix = _numberService.Postfix;
                            // The start number is only provisional. UsedNumbersReserveNewEntries
                            // gets the one-element list and must return exactly one entry (Single
                            // throws otherwise), and that entry's number replaces it.
                            characteristic1.CharacteristicNumber = _numberService.StartNumber;

                            var newNumber = _characteristicLogic.UsedNumbersReserveNewEntries(documentVersion.Id,
                                documentVersion.InspectionPlanVersionId, new List<Characteristic> { characteristic1 });
                            characteristic1.CharacteristicNumber = newNumber.Single().Number;

                            // The new sort number is one above the highest SortNumber among
                            // non-deleted characteristics referenced in this version. For example,
                            // existing 3, 7 and 5 give 8. Each SortNumber must parse as an int, or
                            // int.Parse throws and the transaction is rolled back.
                            var max = context.Characteristics
                                                  .Include(c => c.ReferencedCadCharacteristics)
                                                  .Where(c =>
                                                      c.ReferencedCadCharacteristics
                                                          .Any(r => r.VersionId == documentVersion.Id) &&
                                                      !c.Deleted)
                                                  .Select(c => int.Parse(c.SortNumber)).MaxOrDefault(0) + 1;

                            characteristic1.SortNumber = max.ToString(CultureInfo.InvariantCulture);

                            // Stamp text is the full stamp number padded to the configured minimum
                            // digit count; a null result becomes an empty caption.
                            var stampText = characteristic1.StampNumberFull(_settingsManager.Settings.MinimumStampNumberDigits.Value) ?? "";

                            // Null element and viewport handles mean the CAD characteristic
                            // references no drawing elements; the stamp is placed at the clicked
                            // point.
                            AddCharacteristicProperties(context, cadCommands, documentVersion, characteristic1, null, null, point,
                                stampText);
                            context.Add(characteristic1);
                            // Saving before Commit makes the rows part of the transaction.
                            // Committing only after the CAD objects exist keeps database and
                            // drawing in step if creation fails.
                            context.SaveChanges();
                            transaction.Commit();
                        }

                        cadCommands.EndTransaction();
                    }
                    catch
                    {
                        transaction.Rollback();
                        cadCommands.AbortTransaction();
                        throw;
                    }
                }

                return characteristic1;
            });

            // Tagging and the event happen outside the transaction, after commit. A tagging
            // failure is only logged by SetTag and does not undo the saved characteristic.
            if (characteristic != null)
            {
                var characteristics = new List<Characteristic> { characteristic };
                SetTag(characteristics);
                var createdEvent = new CharacteristicsAddedEvent(characteristics, documentVersion,
                    CharacteristicsAddedEventSourceEnum.DataAnalyzer);
                _eventAggregator.PublishEvent(createdEvent);
            }
            else
            {
                // Reached when the text was not recognised or another transaction was active; both
                // cases surface to the caller as this exception.
                throw new Exception("Text is not valid for Characteristic");
            }

            return characteristic;
        }

        /// <inheritdoc />
        public ICollection<Characteristic> Analyze(ICollection<CadElementInfo> cadElementInfos,
            DocumentVersion documentVersion, CharacteristicClass stampAsClass, bool areaSelection)
        {
            // Batch entry point for a set of selected CAD elements. It removes duplicates, creates
            // and saves characteristics, then applies the selected tag and publishes the event.
            // Finally it advances the next start number past the largest assigned number.
            _logger.Debug($"{nameof(Analyze)} {cadElementInfos.Count} CadElementInfos in DocumentVersion {documentVersion.Title}");

            if (documentVersion == null)
            {
                throw new ArgumentNullException(nameof(documentVersion));
            }

            if (documentVersion.Id == Guid.Empty)
            {
                throw new ArgumentException("documentVersion must have a valid id", nameof(documentVersion));
            }
            
            // Without the professional option, a document whose original file name ends in "pdf"
            // yields an empty list and nothing is created.
            if (!HasProfessionalOption && documentVersion.OriginalFileName.EndsWith("pdf"))
            {
                return new List<Characteristic>();
            }

            // Duplicates are removed before analysis so the same text reported twice by the CAD
            // side does not produce two characteristics.
            cadElementInfos = RemoveDuplicates(cadElementInfos);

            var characteristics = AnalyzeWithoutRenumber(cadElementInfos, documentVersion, stampAsClass, areaSelection);
            if (characteristics == null)
            {
                return null;
            }

            SetTag(characteristics);

            // With no new characteristics, no event is published and the next start number is left
            // unchanged.
            if (characteristics.Count != 0)
            {
                var createdEvent =
                    new CharacteristicsAddedEvent(characteristics, documentVersion,
                        CharacteristicsAddedEventSourceEnum.DataAnalyzer);
                _eventAggregator.PublishEvent(createdEvent);

                // Characteristics without a number count as 1 here. With numbers 10, 12 and 14
                // assigned, 14 is passed on to SetNextStartNumber.
                var largestNumber = characteristics.Max(x => x.CharacteristicNumber.GetValueOrDefault(1));
                _characteristicLogic.SetNextStartNumber(largestNumber);
            }

            return characteristics;
        }

        /// <summary>
        /// Avoid duplicates in CadElementInfos. Some CAD system like NXGS might return a character multiple times.
        /// </summary>
        private ICollection<CadElementInfo> RemoveDuplicates(ICollection<CadElementInfo> elements)
        {
            _logger.Trace($"{nameof(RemoveDuplicates)}");

            if (elements == null)
            {
                throw new ArgumentNullException(nameof(elements));
            }

            // Collections with fewer than two elements are returned unchanged, including a single
            // null element; larger ones lose their null entries.
            if (elements.Count < 2)
            {
                return elements;
            }

            // Keeps the first occurrence of each element in input order. Every candidate is
            // compared against all kept elements, so the cost grows with the square of the count.
            var filtered = new Collection<CadElementInfo>();
            foreach (var element in elements.Where(ele => ele != null))
            {
                if (!filtered.Any(cadElementInfo => AreEqual(element, cadElementInfo)))
                {
                    filtered.Add(element);
                }
            }

            return filtered;
        }

        [Pure]
        private bool AreEqual(CadElementInfo element1, CadElementInfo element2)
        {
            // Two elements are equal only when their texts match exactly and their fragment lists
            // match pairwise in the same order. The same fragments in another order count as
            // different.
            if (element1.Text != element2.Text)
            {
                return false;
            }

            if (element1.TextFragments.Length != element2.TextFragments.Length)
            {
                return false;
            }

            // Compares fragment i of one element with fragment i of the other; the length check
            // above guarantees the index stays in range.
            return !element1.TextFragments.Where((t, i) => !AreEqual(t, element2.TextFragments[i])).Any();
        }

        [Pure]
        private bool AreEqual(TextFragment fragment1, TextFragment fragment2)
        {
            // Geometry counts as equal within 0.0001. X values of 10.00005 and 10.0001 match,
            // while 10.0 and 10.0002 do not. Fragment texts must be equal exactly.
            float epsilon = 0.0001f;
            return Math.Abs(fragment1.X - fragment2.X) < epsilon &&
                   Math.Abs(fragment1.Y - fragment2.Y) < epsilon &&
                   Math.Abs(fragment1.Rotation - fragment2.Rotation) < epsilon &&
                   Math.Abs(fragment1.Width - fragment2.Width) < epsilon &&
                   Math.Abs(fragment1.Height - fragment2.Height) < epsilon &&
                   Equals(fragment1.Text, fragment2.Text);
        }

        /// <inheritdoc />
        public ICollection<Characteristic> AnalyzeWithoutRenumber(ICollection<CadElementInfo> cadElementInfos,
            DocumentVersion documentVersion, CharacteristicClass stampAsClass, bool areaSelection)
        {
            // Creates and saves characteristics for CAD elements without the tagging, event and
            // start-number update done by the batch Analyze. It throws on null input or an unsaved
            // version and returns an empty list for no elements.
            _logger.Trace($"{nameof(AnalyzeWithoutRenumber)}");

            if (cadElementInfos == null)
            {
                throw new ArgumentNullException(nameof(cadElementInfos));
            }

            if (documentVersion == null)
            {
                throw new ArgumentNullException(nameof(documentVersion));
            }

            if (documentVersion.Id == Guid.Empty)
            {
                throw new ArgumentException("documentVersion must have a valid id", nameof(documentVersion));
            }

            if (!cadElementInfos.Any())
            {
                return new List<Characteristic>();
            }

            try
            {
                // Each database step below runs through its own ExecuteDbOperation or
                // ExecuteDbFunc call rather than one shared transaction.
                _databaseContextProxy.ExecuteDbOperation(LoadMasterData);

                _databaseContextProxy.ExecuteDbOperation(context =>
                {
                    // Only elements that already point to characteristics are checked. Their
                    // references already flagged as deleted for this version are purged first, so
                    // those characteristics can be recreated cleanly.
                    foreach (var cadElementInfo in cadElementInfos.Where(i => i.ReferencedCharacteristics.Length != 0))
                    {
                        DeleteExistingCharacteristic(context, documentVersion, cadElementInfo);
                    }
                });

                // Start of the sort numbers for this batch: one above the highest existing value
                // in this version. AnalyzeCadElements then counts up from it for each new
                // characteristic.
                var sortNumber = _databaseContextProxy.ExecuteDbFunc(context => context.Characteristics.AsNoTracking()
                                                                             .Include(c => c.ReferencedCadCharacteristics)
                                                                             .Where(c =>
                                                                                 c.ReferencedCadCharacteristics.Any(r =>
                                                                                       r.VersionId ==
                                                                                       documentVersion.Id) &&
                                                                                   !c.Deleted)
                                                                             .Select(c => int.Parse(c.SortNumber)).MaxOrDefault(0) + 1);

                // All stamp template references are loaded once; AnalyzeCadElements picks the one
                // matching the version and template for each stamp.
                var referencedCadStampTemplates =
                    _databaseContextProxy.ExecuteDbFunc(context => context.ReferencedCadStampTemplates.ToList());

                var newCharacteristics = AnalyzeCadElements(documentVersion, cadElementInfos,
                    referencedCadStampTemplates,
                    sortNumber, stampAsClass, areaSelection);

                // The new characteristics arrive with their references, inspection plan links and
                // stamps already attached. AddRange and SaveChanges store the whole graph in one
                // call.
                _databaseContextProxy.ExecuteDbOperation(context =>
                {
                    context.AddRange(newCharacteristics);
                    context.SaveChanges();
                });

                return newCharacteristics;
            }
            catch (Exception e)
            {
                // Failures are logged under this method's name and rethrown unchanged.
                _logger.Error(e, nameof(AnalyzeWithoutRenumber));
                throw;
            }
        }

        /// <summary>
        /// Adds the currently selected characteristic tag, if any, to all given characteristics.
        /// Any failure is logged and swallowed, so tagging never fails an analysis that has already
        /// saved.
        /// </summary>
        private void SetTag(ICollection<Characteristic> characteristics)
        {
            try
            {
                if (_settingsManager.SelectedCharacteristicTag.Value != null)
                {
                    _characteristicTagLogic.Add(_settingsManager.SelectedCharacteristicTag.Value, characteristics);
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, "Cannot set selectedCharacteristic during stamping: {0}", e.Message);
            }
        }

        /// <summary>
        /// Bulk pipeline for the batch path. It parses texts, creates characteristics, creates CAD
        /// characteristics and stamps, sorts the stamps by position, then reserves numbers and
        /// rewrites stamp captions in that sorted order.
        /// </summary>
        private ICollection<Characteristic> AnalyzeCadElements(DocumentVersion documentVersion,
            ICollection<CadElementInfo> cadElementInfos,
            List<ReferencedCadStampTemplate> referencedCadStampTemplates, int sortNumber,
            CharacteristicClass stampAsClass,
            bool areaSelection)
        {
            _logger.Trace($"{nameof(AnalyzeCadElements)}");

            // Read once for the whole batch so every characteristic gets the same special
            // category; an Id of Guid.Empty means none.
            var currSelectedSpecialCategory = _settingsManager.SelectedSpecialCategory.Value;
            if (currSelectedSpecialCategory?.Id.Equals(Guid.Empty) ?? false)
            {
                currSelectedSpecialCategory = null;
            }

            // Parsing runs in parallel. Elements whose parse is null or not flagged
            // ShouldCreateCharacteristic are dropped, and the creator may still return null, which
            // the later filter removes.
            var characteristicInfo = cadElementInfos.AsParallel().Select(elementInfo =>
                    new
                    {
                        elementInfo,
                        regexCharacteristic =
                            _regexParser.GetCharacteristic(elementInfo.Text, _classGroupLookUp, stampAsClass)
                    })
                .Where(a => a.regexCharacteristic != null && a.regexCharacteristic.ShouldCreateCharacteristic)
                .Select(a => new
                {
                    characteristic = _characteristicCreator.CreateCharacteristic(a.regexCharacteristic, _classes,
                        _characteristicTags, _specialCategories, currSelectedSpecialCategory, _project, stampAsClass,
                        areaSelection, false),
                    handles = a.elementInfo.ReferencedObjects.Where(o => o != null).Select(o => o.Handle).ToArray(),
                    viewportIds = a.elementInfo.ViewPortIds,
                    textFragments = a.elementInfo.TextFragments,
                    forcedArrPoints = a.elementInfo.ForceArrPointbasedStampPlacement ? a.elementInfo.DestinationBounds : null
                })
                .ToArray()
                .Where(i => i.characteristic != null)
                .Select(info =>
                {
                    // The number is cleared here and assigned only after sorting by position, so
                    // numbering follows drawing layout rather than selection or parse order.
                    info.characteristic.Id = Guid.NewGuid();
                    info.characteristic.CharacteristicNumber = null;
                    info.characteristic.Prefix = _numberService.Prefix;
                    info.characteristic.Postfix = _numberService.Postfix;

                    return new
                    {
                        characteristic = info.characteristic,
                        cadCharacteristic = new CadCharacteristic
                        {
                            Guid = info.characteristic.Id,
                            ReferencedElements = info.handles,
                            TextBounds = info.forcedArrPoints,
                            ViewPortIds = info.viewportIds.ToArray()
                        }
                    };
                }).ToArray();

            var cadCommand = _cadCommandsScoper.Get(documentVersion);
            // One call creates all CAD characteristics. The returned handles are paired with
            // characteristicInfo by position in Zip, which stops at the shorter of the two
            // sequences.
            var charHandles = cadCommand.CreateCadCharacteristics(
                    characteristicInfo.Select(c => c.cadCharacteristic).ToArray());

            var newCharacteristics = charHandles.Zip(characteristicInfo,
                (handle, info) =>
                {
                    // Each characteristic gets exactly one reference: the new CAD handle in this
                    // document version.
                    info.characteristic.ReferencedCadCharacteristics = new List<ReferencedCadCharacteristic>
                    {
                        new ReferencedCadCharacteristic
                        {
                            CharacteristicId = info.characteristic.Id,
                            VersionId = documentVersion.Id,
                            Handle = handle
                        }
                    };

                    info.characteristic.CharacteristicInspectionPlanVersions ??=
                        new List<CharacteristicInspectionPlanVersion>();

                    info.characteristic.CharacteristicInspectionPlanVersions.Add(
                        new CharacteristicInspectionPlanVersion
                        {
                            CharacteristicId = info.characteristic.Id,
                            InspectionPlanVersionId = documentVersion.InspectionPlanVersionId
                        });

                    return info.characteristic;
                }).ToArray();

            // Stamps start with empty text because the number is not known yet. The caption is set
            // later through ModifyCadStamps once numbers are reserved.
            var cadStamps = newCharacteristics.Select(characteristic =>
            {
                var stamp = new Stamp
                {
                    Id = Guid.NewGuid(),
                    Text = string.Empty,
                    ReferencedCadStamps = new List<ReferencedCadStamp>
                    {
                        new ReferencedCadStamp
                        {
                            VersionId = documentVersion.Id
                        }
                    }
                };
                // The stamp template comes from the characteristic's special category. The
                // template handle is only the one placed in this document version, or null if
                // there is none.
                var templateId = characteristic.SpecialCategory.StampTemplateId;
                stamp.StampTemplateId = templateId;

                var charHandle = characteristic.ReferencedCadCharacteristics
                    ?.FirstOrDefault(r => r.VersionId == documentVersion.Id)?.Handle;

                var templateHandle = referencedCadStampTemplates.FirstOrDefault(r =>
                    r.VersionId == documentVersion.Id &&
                    r.StampTemplateId == templateId)?.Handle;

                characteristic.Stamps = new List<Stamp> { stamp };

                return new CadStamp
                {
                    Guid = stamp.Id,
                    Caption = stamp.Text,
                    CharacteristicHandle = charHandle,
                    TemplateHandle = templateHandle,
                    TemplateBitFlags = UseTemplateBitFlags.PropAll
                };
            }).ToArray();

            // Stamp handles are matched to newCharacteristics and cadStamps by index. Each handle
            // is stored both on the database reference and on the CadStamp, so the caption update
            // can find it.
            var stampHandles = cadCommand.CreateCadStamps(cadStamps).ToList();
            for (var i = 0; i < stampHandles.Count; i++)
            {
                var refStamp = newCharacteristics[i].Stamps.First().ReferencedCadStamps.First();
                refStamp.Handle = cadStamps[i].Handle = stampHandles[i];
                refStamp.StampId = newCharacteristics[i].Stamps.First().Id;
            }

            // A temporary selection set with a fresh Guid name holds the new stamps only long
            // enough to sort them top-left to bottom-right; it is cleared right after.
            var selectionSetName = Guid.NewGuid().ToString();
            cadCommand.CharacteristicStampSelect(SelectFunctionEnum.PreFiltered, SelectOptionFlags.PreSelect,
                selectionSetName, stampHandles);
            var sortedHandles =
                cadCommand.CharacteristicStampSortByPosition(selectionSetName, "TopLeftToBottomRight", null);

            cadCommand.SelectionSetClear(selectionSetName);

            // Maps each sorted stamp handle back to its characteristic. A handle not found among
            // the new stamps makes First throw.
            var result = sortedHandles.Select(h =>
                newCharacteristics.First(c => c.Stamps.Any(s => s.ReferencedCadStamps.Any(r => r.Handle == h)))).ToArray();

            var characteristicIds = result.Select(currChar => currChar.Id).ToList();

            var numberIncrement = _settingsManager.Settings.DefaultStampIncrementSetting.Value;

            // Numbers are reserved in sorted order from the start number with the configured
            // increment. With start 10 and increment 5, three stamps get 10, 15 and 20.
            var newNumbers = _characteristicLogic.UsedNumbersReserveNewEntries(_numberService.StartNumber,
                numberIncrement, _numberService.Prefix, _numberService.Postfix, documentVersion.Id,
                documentVersion.InspectionPlanVersionId, characteristicIds);

            // idx is captured by the projection below. The ToArray call runs it exactly once, so
            // the i-th sorted characteristic takes the i-th reserved number.
            var idx = 0;

            var cadStampsModify = result.Select(c =>
            {
                c.CharacteristicNumber = newNumbers[idx++].Number;
                // Sort numbers count up by one from the value passed in. Starting at 8 with three
                // characteristics gives 8, 9 and 10 in position order.
                c.SortNumber = (sortNumber++).ToString(CultureInfo.InvariantCulture);
                // The stamp text is read only after ReplaceStampText has run on the numbered
                // characteristic, and it becomes the new CAD caption.
                _characteristicLogic.ReplaceStampText(c);
                var stamp = c.Stamps.First();
                var cs = cadStamps.First(cs => cs.Guid == stamp.Id);
                return new CadStamp
                {
                    Handle = cs.Handle,
                    Caption = stamp.Text
                };
            }).ToArray();

            // Only handle and caption are sent, so the update changes the stamp text of each
            // placed stamp.
            cadCommand.ModifyCadStamps(cadStampsModify);

            return result;
        }

        /// <summary>
        /// For each characteristic the element references, removes its reference rows marked
        /// deleted for this version. It removes the characteristic itself only when no references
        /// remain. Characteristics with no deleted reference in this version are left alone.
        /// </summary>
        private void DeleteExistingCharacteristic(DatabaseContext context, DocumentVersion documentVersion,
            CadElementInfo cadElementInfo)
        {
            _logger.Trace($"{nameof(DeleteExistingCharacteristic)}");

            // Loads the characteristics with their related data so the reference collection can be
            // inspected and edited through the tracked entities.
            var existingCharacteristics = context.Characteristics
                .Include(c => c.LocalizedProperties)
                .Include(c => c.Class)
                .Include(c => c.ReferencedCadCharacteristics)
                .Include(c => c.CharacteristicInspectionPlanVersions)
                .Include(c => c.SpecialCategory)
                .Include(s => s.SpecialCategory.LocalizedProperties)
                .Where(c => cadElementInfo.ReferencedCharacteristics.Contains(c.Id)).ToList();

            foreach (var character in existingCharacteristics)
            {
                if (character != null)
                {
                    if (character.ReferencedCadCharacteristics.Any(r =>
                        r.Deleted && r.VersionId == documentVersion.Id))
                    {
                        var rch = character.ReferencedCadCharacteristics.FirstOrDefault(r =>
                            r.Deleted && r.VersionId == documentVersion.Id);

                        if (rch != null)
                        {
                            // The row is removed from the navigation collection so the Count check
                            // below sees it gone, and from the context so it is deleted when
                            // changes are saved.
                            character.ReferencedCadCharacteristics.Remove(rch);
                            context.ReferencedCadCharacteristics.Remove(rch);
                        }

                        // A characteristic still referenced by another version or handle stays.
                        // One whose last reference was just removed is deleted.
                        if (character.ReferencedCadCharacteristics.Count == 0)
                        {
                            context.Characteristics.Remove(character);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Links a characteristic to a new CAD characteristic and a newly placed stamp at clickPos,
        /// adding stamp text and reference rows. The changes are only staged in the context; the
        /// caller saves them. Errors are logged and rethrown.
        /// </summary>
        public void AddCharacteristicProperties(DatabaseContext context, ICadCommands cadCommands,
            DocumentVersion documentVersion, Characteristic characteristic, string[] elementHandles,
            string[] viewportHandles, Point3D clickPos, string stampText)
        {
            _logger.Trace($"{nameof(AddCharacteristicProperties)}");
            try
            {
                // Must run before AddReferencedStamp, which looks up the CAD characteristic handle
                // for this version from the references set here.
                AddReferencedCharacteristic(cadCommands, documentVersion, characteristic, elementHandles,
                    viewportHandles);

                var stamp = new Stamp
                {
                    Id = Guid.NewGuid(),
                    Text = stampText
                };

                // A null stamp handle makes AddReferencedStamp create a new CAD stamp rather than
                // modify an existing one.
                AddReferencedStamp(context, cadCommands, documentVersion, characteristic, stamp, null, clickPos);
                // Any existing stamps are kept, and the new one is appended. It is added to the
                // context itself: found only through a tracked characteristic, a stamp with its
                // own Id would be taken for an existing one.
                characteristic.Stamps ??= new List<Stamp>();
                characteristic.Stamps.Add(context.Add(stamp).Entity);
            }
            catch (Exception e)
            {
                _logger.Error(e, "Cannot AddCharacteristicAddCharacteristicProperties");
                throw;
            }
        }

        /// <summary>
        /// Creates the CAD characteristic on the drawing and records its handle as the
        /// characteristic's only reference for this version. Any earlier reference list is
        /// replaced. Errors are logged and rethrown.
        /// </summary>
        private void AddReferencedCharacteristic(ICadCommands cadCommands, DocumentVersion documentVersion,
            Characteristic characteristic,
            string[] elementHandles, string[] viewportHandles)
        {
            _logger.Trace($"{nameof(AddReferencedCharacteristic)}");

            try
            {
                var charHandle =
                    cadCommands.CreateCadCharacteristic(
                        new CadCharacteristic
                        {
                            Guid = characteristic.Id,
                            ReferencedElements = elementHandles,
                            ViewPortIds = viewportHandles
                        });

                characteristic.ReferencedCadCharacteristics = new List<ReferencedCadCharacteristic>
                {
                    new ReferencedCadCharacteristic
                    {
                        CharacteristicId = characteristic.Id,
                        VersionId = documentVersion.Id,
                        Handle = charHandle
                    }
                };

                characteristic.CharacteristicInspectionPlanVersions ??=
                    new List<CharacteristicInspectionPlanVersion>();

                // The characteristic is also linked to the version's inspection plan version.
                // CharacteristicId is left unset and is filled by the entity framework from the
                // owning characteristic when saved.
                characteristic.CharacteristicInspectionPlanVersions.Add(
                    new CharacteristicInspectionPlanVersion
                    {
                        InspectionPlanVersionId = documentVersion.InspectionPlanVersionId
                    });
            }
            catch (Exception e)
            {
                _logger.Error(e, "ErrorAddReferencedCharacteristic");
                throw;
            }
        }

        /// <summary>
        /// With no stamp handle, creates a CAD stamp at clickPos using the special category's
        /// template. With a handle, it re-links that existing stamp to the characteristic. Either
        /// way the stamp ends up with a single reference for this version.
        /// </summary>
        private void AddReferencedStamp(DatabaseContext context, ICadCommands cadCommands, DocumentVersion documentVersion,
            Characteristic characteristic,
            Stamp stamp, string stampHandle, Point3D clickPos)
        {
            _logger.Trace($"{nameof(AddReferencedStamp)}");

            try
            {
                // Null when the characteristic has no reference in this version; the stamp is then
                // created or modified without a characteristic handle.
                var charHandle = characteristic.ReferencedCadCharacteristics
                    ?.FirstOrDefault(r => r.VersionId == documentVersion.Id)?.Handle;

                if (stampHandle == null)
                {
                    // First throws if the characteristic's SpecialCategoryId matches no special
                    // category, which aborts the stamp through the catch below.
                    stamp.StampTemplateId = context.SpecialCategories.First(sc =>
                            sc.Id == characteristic.SpecialCategoryId)
                        .StampTemplateId;

                    var referencedCadStampTemplate = context.ReferencedCadStampTemplates
                        .FirstOrDefault(r =>
                            r.VersionId == documentVersion.Id &&
                            r.StampTemplateId == stamp.StampTemplateId);

                    // Null when the template has not been placed in this document version.
                    string templateHandle = referencedCadStampTemplate?.Handle;

                    stampHandle = cadCommands.CreateCadStamp(new CadStamp
                    {
                        Guid = stamp.Id,
                        Caption = stamp.Text,
                        CharacteristicHandle = charHandle,
                        Destination = clickPos,
                        TemplateHandle = templateHandle,
                        TemplateBitFlags = UseTemplateBitFlags.PropAll
                    });
                }
                else
                {
                    cadCommands.ModifyCadStamp(new CadStamp
                    {
                        Handle = stampHandle,
                        Guid = stamp.Id,
                        CharacteristicHandle = charHandle
                    });
                }

                // Replaces any earlier references, so the stamp points only at this handle in this
                // version.
                stamp.ReferencedCadStamps = new List<ReferencedCadStamp>
                {
                    new ReferencedCadStamp
                    {
                        Handle = stampHandle,
                        VersionId = documentVersion.Id
                    }
                };
            }
            catch (Exception e)
            {
                _logger.Error(e, "ErrorAddReferencedStamp");
                throw;
            }
        }

        /// <summary>
        /// Refreshes the cached master data when the first project in the database differs from the
        /// cached one. If both Ids are equal, or both null, the cache is kept as is.
        /// </summary>
        private void LoadMasterData(DatabaseContext context)
        {
            _logger.Debug($"{nameof(LoadMasterData)}");

            var project = context.Projects.FirstOrDefault(x => x != null);
            // After ClearProjectData, _project is null, so any existing project forces a reload.
            // With no project in the database and an empty cache, nothing is loaded and the fields
            // stay null.
            if (project?.Id != _project?.Id)
            {
                _project = project;
                _classes = context.CharacteristicClasses.Include(c => c.LocalizedProperties).ToList();
                _classGroupLookUp = context.CharacteristicClasses.ToDictionary(c => c.FriendlyName, c => c.ClassGroup);
                _characteristicTags = context.CharacteristicTags.Include(f => f.LocalizedProperties).ToList();
                _specialCategories = context.SpecialCategories.Include(c => c.LocalizedProperties).ToList();
            }
        }

        /// <inheritdoc />
        public void ClearProjectData()
        {
            _project = null;
            _classes = null;
            _classGroupLookUp = null;
            _characteristicTags = null;
            _specialCategories = null;
        }

        /// <inheritdoc />
        public void OnEventHandler(SpecialCategoriesUpdatedEvent e)
        {
            // Special categories changed, so cached categories and related data are discarded and
            // reloaded on the next analysis.
            ClearProjectData();
        }

        /// <inheritdoc />
        public void OnEventHandler(ProjectClosedEvent e)
        {
            // The closed project's cached data must not be used for the next project.
            ClearProjectData();
        }
    }
}
