/*
 * Compares the characteristics of two document versions and carries characteristics from a source
 * version into a target version. CompareDocuments loads every non-deleted characteristic once,
 * then sorts them in three passes: matched pairs, then target-only, then source-only. Each pass
 * removes what it used from the shared list, so later passes skip it. The transfer entry points
 * build new target characteristics by copying source data and write them through
 * AddTargetCharsToDatabase or an inline transaction. They then call MergeCharacteristic, which
 * copies category, tags, numbers and stamp positions across, and report progress and completion
 * through the event aggregator.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataClasses;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.CrossCutting.Settings;
using Telvatec.Syretia.Logic.CadCommands.Contract;
using Telvatec.Syretia.Logic.DataAnalyzer;
using Telvatec.Syretia.Logic.DataClasses;
using Telvatec.Syretia.Logic.Events;
using Telvatec.Syretia.Ui.Interactivity.Contract;
using Microsoft.EntityFrameworkCore;
using Telvatec.Syretia.Data.DatabaseContext;
using Telvatec.Syretia.Cad.Contract;
using System.Windows;

namespace Telvatec.Syretia.Logic
{
    /// <summary>
    /// Holds no mutable state of its own, since every field is readonly and set once in the
    /// constructor, so each call works only through the injected services and sees the current
    /// database and CAD state.
    /// </summary>
    public class CompareLogic : ICompareLogic
    {
        /// <summary>
        /// Resolves the CAD command set for a document version; source and target commands are
        /// always looked up separately by passing the respective version.
        /// </summary>
        private readonly ICadCommandsScoper _cadCommandsScoper;
        /// <summary>
        /// Supplies characteristic lookups by id or by version, plus the numbering helpers that
        /// reserve, assign and advance characteristic numbers after new characteristics are
        /// created.
        /// </summary>
        private readonly ICharacteristicLogic _characteristicLogic;
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Parses CAD text into a characteristic and attaches CAD references and properties to new
        /// characteristics inside a given database context.
        /// </summary>
        private readonly IDataAnalyzer _dataAnalyzer;
        private readonly IDialogService _dialogService;
        private readonly ILocalization _localization;
        private readonly ILogging _logger;
        /// <summary>
        /// Runs work against a database context: ExecuteDbFunc returns the value of the lambda and
        /// ExecuteDbOperation runs it for its side effects.
        /// </summary>
        private readonly DatabaseContextProxy _databaseContextProxy;
        /// <summary>
        /// Read for MergedCharacteristicNumber, which decides whether merged numbers are copied
        /// from the source or reserved anew, and for MinimumStampNumberDigits, which pads stamp
        /// text.
        /// </summary>
        private readonly ISettingsManager _settingsManager;

        public CompareLogic(ILogging logger, ICadCommandsScoper cadCommandsScoper, IEventAggregator eventAggregator, ISettingsManager settingsManager, IDataAnalyzer dataAnalyzer, ICharacteristicLogic characteristicLogic, DatabaseContextProxy databaseContextProxy, IDialogService dialogService, ILocalization localization)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _cadCommandsScoper = cadCommandsScoper ?? throw new ArgumentNullException(nameof(cadCommandsScoper));
            _eventAggregator = eventAggregator ?? throw new ArgumentNullException(nameof(eventAggregator));
            _dataAnalyzer = dataAnalyzer ?? throw new ArgumentNullException(nameof(dataAnalyzer));
            _characteristicLogic = characteristicLogic ?? throw new ArgumentNullException(nameof(characteristicLogic));
            // The proxy, dialog service and localization are stored without a null check, so a
            // null here only surfaces when CompareDocuments, a transfer or a merge first uses it.
            _databaseContextProxy = databaseContextProxy;
            _dialogService = dialogService;
            _localization = localization;
            _settingsManager = settingsManager ?? throw new ArgumentNullException(nameof(settingsManager));
        }

        /// <summary>
        /// Returns one ComparedCharacteristic for every matched pair, every added and every removed
        /// characteristic, ordered by the source stamp number; added entries have no source and
        /// sort by a null key, which the default comparer puts before all non-null keys.
        /// </summary>
        public ICollection<ComparedCharacteristic> CompareDocuments(
            DocumentVersion sourceDocumentVersion,
            DocumentVersion targetDocumentVersion)
        {
            _logger.Trace();
            if (sourceDocumentVersion == null) { throw new ArgumentNullException(nameof(sourceDocumentVersion)); }
            if (targetDocumentVersion == null) { throw new ArgumentNullException(nameof(targetDocumentVersion)); }
            // An empty Guid is rejected because every version match below compares
            // ReferencedCadCharacteristics.VersionId with this Id, and no real reference would
            // match it.
            if (sourceDocumentVersion.Id == Guid.Empty)
            {
                throw new ArgumentException("documentVersions Id must not be empty", nameof(sourceDocumentVersion));
            }
            if (targetDocumentVersion.Id == Guid.Empty)
            {
                throw new ArgumentException("documentVersions Id must not be empty", nameof(targetDocumentVersion));
            }

            // Loads the non-deleted characteristics of all versions untracked, with every
            // navigation the comparison reads (localized comment, stamps, class, category, CAD
            // references and tags), so the lists are read-only snapshots and nothing changed on
            // them is saved.
            var characteristicList = _databaseContextProxy.ExecuteDbFunc(context =>
                 context.Characteristics.AsNoTracking()
                .Include(c => c.LocalizedProperties)
                .Include(c => c.Stamps).ThenInclude(s => s.ReferencedCadStamps)
                .Include(c => c.Source).ThenInclude(src => src.Stamps).ThenInclude(stamp => stamp.ReferencedCadStamps)
                .Include(characteristic => characteristic.Class).ThenInclude(cls => cls.LocalizedProperties)
                .Include(characteristic => characteristic.SpecialCategory).ThenInclude(cat => cat.LocalizedProperties)
                .Include(c => c.ReferencedCadCharacteristics)
                .Include(c => c.TaggedCharacteristics).ThenInclude(t => t.CharacteristicTag)
                .Where(c => !c.Deleted).ToList());

            var comparedCharacteristics = new List<ComparedCharacteristic>();

            // Order matters: matched pairs are found first and removed from characteristicList, so
            // the added and removed passes only see characteristics left without a partner.
            FindSameCharacteristics(characteristicList, sourceDocumentVersion, targetDocumentVersion, comparedCharacteristics);
            FindNewCharacteristics(characteristicList, sourceDocumentVersion, targetDocumentVersion, comparedCharacteristics);
            FindMissingCharacteristics(characteristicList, sourceDocumentVersion, targetDocumentVersion, comparedCharacteristics);

            return comparedCharacteristics.OrderBy(cc => cc.SourceCharacteristic?.StampNumberFullForSorting).ToList();
        }

        /// <summary>
        /// Adds a comparison for each joined pair and removes both members from the shared list, so
        /// FindNewCharacteristics and FindMissingCharacteristics cannot also report them as added
        /// or removed.
        /// </summary>
        private void FindSameCharacteristics(IList<Characteristic> characteristicList, DocumentVersion sourceDocumentVersion, DocumentVersion targetDocumentVersion, ICollection<ComparedCharacteristic> comparedCharacteristics)
        {
            var sameCharacteristics = GetSameCharacteristics(characteristicList, sourceDocumentVersion, targetDocumentVersion);

            foreach (var tuple in sameCharacteristics)
            {
                var comparedCharacteristic = CreateComparedCharacteristic(tuple.Item1, tuple.Item2);
                comparedCharacteristics.Add(comparedCharacteristic);

                var removed = characteristicList.Remove(tuple.Item1);
                removed = characteristicList.Remove(tuple.Item2) || removed; // Ensure we call remove on both items before checking if something was removed
            }
        }

        /// <summary>
        /// A characteristic belongs to a version here only if all its CAD references are
        /// non-deleted and point at that version; one with a deleted reference, or with references
        /// in both versions, falls out of both lists. All on an empty reference list is true, so a
        /// characteristic without references lands in both lists.
        /// </summary>
        private static List<Tuple<Characteristic, Characteristic>> GetSameCharacteristics(
            IList<Characteristic> characteristicList,
            DocumentVersion sourceDocumentVersion,
            DocumentVersion targetDocumentVersion)
        {
            var sourceCharacteristics = characteristicList.Where(c => c.ReferencedCadCharacteristics.All(r => !r.Deleted && r.VersionId == sourceDocumentVersion.Id)).ToList();
            var targetCharacteristics = characteristicList.Where(c => c.ReferencedCadCharacteristics.All(r => !r.Deleted && r.VersionId == targetDocumentVersion.Id)).ToList();

            // Inner join on the key from GetValidOrDefaultCompareSourceId: characteristics with no
            // key match on the other side are dropped, and a key repeated on either side yields
            // one tuple for each combination, e.g. two sources and one target sharing a key give
            // two pairs.
            return
                sourceCharacteristics.Join(targetCharacteristics, src => src.GetValidOrDefaultCompareSourceId(),
                    dst => dst.GetValidOrDefaultCompareSourceId(), (src, dst) => new Tuple<Characteristic, Characteristic>(src, dst)).ToList();
        }

        /// <summary>
        /// Selects characteristics with at least one live reference in the source version and no
        /// live reference in the target version; each becomes a Removed entry with a null target
        /// and all properties flagged.
        /// </summary>
        private void FindMissingCharacteristics(IList<Characteristic> characteristicList, DocumentVersion sourceDocumentVersion, DocumentVersion targetDocumentVersion, ICollection<ComparedCharacteristic> comparedCharacteristics)
        {
            var inSourceButNotTargetCharacteristics = characteristicList.Where(c =>
                c.ReferencedCadCharacteristics.Any(r => r.VersionId == sourceDocumentVersion.Id && !r.Deleted) &&
                c.ReferencedCadCharacteristics.All(r => r.VersionId != targetDocumentVersion.Id || r.Deleted)).ToList();

            foreach (var removed in inSourceButNotTargetCharacteristics)
            {
                // Guards against recording a characteristic a second time as the source of a
                // comparison that is already in the list.
                if (comparedCharacteristics.All(c => c.SourceCharacteristic?.Id != removed.Id))
                {
                    var comparedCharacteristic = CreateComparedCharacteristic(removed, null);
                    comparedCharacteristics.Add(comparedCharacteristic);
                    characteristicList.Remove(removed);
                }
            }
        }

        /// <summary>
        /// Mirrors the removed pass: at least one live reference in the target, none live in the
        /// source, producing Added entries with a null source; the two conditions exclude each
        /// other, so no characteristic qualifies for both passes.
        /// </summary>
        private void FindNewCharacteristics(IList<Characteristic> characteristicList, DocumentVersion sourceDocumentVersion, DocumentVersion targetDocumentVersion, ICollection<ComparedCharacteristic> comparedCharacteristics)
        {
            var inTargetButNotInSourceCharacteristics = characteristicList.Where(c =>
                c.ReferencedCadCharacteristics.Any(r => r.VersionId == targetDocumentVersion.Id && !r.Deleted) && c.ReferencedCadCharacteristics.All(r => r.VersionId != sourceDocumentVersion.Id || r.Deleted)).ToList();

            foreach (var added in inTargetButNotInSourceCharacteristics)
            {
                // Guards against recording a characteristic a second time as the target of a
                // comparison that is already in the list.
                if (comparedCharacteristics.All(c => c.TargetCharacteristic?.Id != added.Id))
                {
                    var comparedCharacteristic = CreateComparedCharacteristic(null, added);
                    comparedCharacteristics.Add(comparedCharacteristic);
                    characteristicList.Remove(added);
                }
            }
        }

        /// <summary>
        /// Picks the change state from which sides are present. Only a target gives Added and only
        /// a source gives Removed, both with every flag set. Both sides with the same Id give
        /// NoChange with no flags. Two different characteristics are compared field by field, each
        /// difference ORs in a flag, and any flag makes the state Changed. Example: equal except
        /// NominalValue "10" against "10.5" and Count 1 against 2 gives NominalValue | Count and
        /// Changed.
        /// </summary>
        public ComparedCharacteristic CreateComparedCharacteristic(Characteristic sourceCharacteristic, Characteristic targetCharacteristic)
        {
            // Both null is rejected because there is nothing to classify, and the Id comparison
            // below would dereference a null.
            if (sourceCharacteristic == null && targetCharacteristic == null)
            {
                throw new ArgumentException("Source and target characteristic cannot both be null.");
            }

            // These defaults stand for the same-Id case, which skips the field comparison
            // entirely.
            var changeState = ChangeStateEnum.NoChange;
            var changedProperties = ChangedPropertiesFlags.None;

            if (sourceCharacteristic == null && targetCharacteristic != null)
            {
                changeState = ChangeStateEnum.Added;
                changedProperties = ChangedPropertiesFlags.All;
            }
            else if (targetCharacteristic == null && sourceCharacteristic != null)
            {
                changeState = ChangeStateEnum.Removed;
                changedProperties = ChangedPropertiesFlags.All;
            }
            else if (sourceCharacteristic.Id != targetCharacteristic.Id)
            {
                _ = EqualsNullIsEmpty(sourceCharacteristic.OriginalCadText, targetCharacteristic.OriginalCadText);

                // A text difference only counts when at least one side is an attributive type; for
                // other types a different text alone sets no flag.
                if (!EqualsNullIsEmpty(sourceCharacteristic.Text, targetCharacteristic.Text) &&
                     (sourceCharacteristic.IsAttributiveType || targetCharacteristic.IsAttributiveType))
                {
                    changedProperties |= ChangedPropertiesFlags.Text;
                }

                if (!Equals(sourceCharacteristic.CharacteristicType, targetCharacteristic.CharacteristicType))
                {
                    changedProperties |= ChangedPropertiesFlags.Type;
                }

                _ = Equals(sourceCharacteristic.CharacteristicNumber, targetCharacteristic.CharacteristicNumber);

                // String fields go through EqualsNullIsEmpty, so a null on one side and "" on the
                // other count as equal; fields compared with plain Equals get no such folding.
                if (!EqualsNullIsEmpty(sourceCharacteristic.NominalValue, targetCharacteristic.NominalValue))
                {
                    changedProperties |= ChangedPropertiesFlags.NominalValue;
                }

                if (!Equals(sourceCharacteristic.NominalUnit, targetCharacteristic.NominalUnit))
                {
                    changedProperties |= ChangedPropertiesFlags.NominalUnit;
                }

                if (!EqualsNullIsEmpty(sourceCharacteristic.UpperTolerance, targetCharacteristic.UpperTolerance))
                {
                    changedProperties |= ChangedPropertiesFlags.UpperTolerance;
                }

                if (!Equals(sourceCharacteristic.LowerTolerance, targetCharacteristic.LowerTolerance))
                {
                    changedProperties |= ChangedPropertiesFlags.LowerTolerance;
                }

                if (!Equals(sourceCharacteristic.ToleranceUnit, targetCharacteristic.ToleranceUnit))
                {
                    changedProperties |= ChangedPropertiesFlags.ToleranceUnit;
                }

                if (!EqualsNullIsEmpty(sourceCharacteristic.Fit, targetCharacteristic.Fit))
                {
                    changedProperties |= ChangedPropertiesFlags.Fit;
                }

                if (!Equals(sourceCharacteristic.Count, targetCharacteristic.Count))
                {
                    changedProperties |= ChangedPropertiesFlags.Count;
                }

                if (!EqualsNullIsEmpty(sourceCharacteristic.Reference, targetCharacteristic.Reference))
                {
                    changedProperties |= ChangedPropertiesFlags.Reference;
                }

                if (!EqualsNullIsEmpty(sourceCharacteristic.ReferenceSystem, targetCharacteristic.ReferenceSystem))
                {
                    changedProperties |= ChangedPropertiesFlags.ReferenceSystem;
                }

                if (!Equals(sourceCharacteristic.MinMax, targetCharacteristic.MinMax))
                {
                    changedProperties |= ChangedPropertiesFlags.MinMax;
                }

                if (!EqualsNullIsEmpty(sourceCharacteristic.ConditionsString, targetCharacteristic.ConditionsString))
                {
                    changedProperties |= ChangedPropertiesFlags.Conditions;
                }

                if (!Equals(sourceCharacteristic.UseToleranceTable, targetCharacteristic.UseToleranceTable))
                {
                    changedProperties |= ChangedPropertiesFlags.UseToleranceTable;
                }

                if (!Equals(sourceCharacteristic.ToleranceTableId, targetCharacteristic.ToleranceTableId))
                {
                    changedProperties |= ChangedPropertiesFlags.ToleranceTableId;
                }

                if (!Equals(sourceCharacteristic.ToleranceTableColumn, targetCharacteristic.ToleranceTableColumn))
                {
                    changedProperties |= ChangedPropertiesFlags.ToleranceTableColumn;
                }

                // Class and category are compared by their foreign-key ids, not by the loaded
                // Class or SpecialCategory objects.
                if (sourceCharacteristic.ClassId != targetCharacteristic.ClassId)
                {
                    changedProperties |= ChangedPropertiesFlags.Class;
                }

                if (sourceCharacteristic.SpecialCategoryId != targetCharacteristic.SpecialCategoryId)
                {
                    changedProperties |= ChangedPropertiesFlags.Category;
                }

                if (!EqualsNullIsEmpty(sourceCharacteristic.CustomProperties, targetCharacteristic.CustomProperties))
                {
                    changedProperties |= ChangedPropertiesFlags.CustomProperties;
                }

                // Tag equality is decided by ContainsSameElementsAs with a pairing that reads one
                // side's tag id through the CharacteristicTag navigation, so the tags must be
                // loaded with that navigation, as the Include in CompareDocuments does.
                if (!sourceCharacteristic.TaggedCharacteristics.ContainsSameElementsAs(
                    targetCharacteristic.TaggedCharacteristics,
                    (a, b) => a.CharacteristicTagId == b.CharacteristicTag.Id))
                {
                    changedProperties |= ChangedPropertiesFlags.Tag;
                }

                // Only the comment of the localized entry that GetLocalizedProperties picks is
                // compared; a missing entry yields a null comment through the null-conditional,
                // which EqualsNullIsEmpty treats like an empty one.
                if (!EqualsNullIsEmpty(
                    sourceCharacteristic.GetLocalizedProperties()?.Comment,
                    targetCharacteristic.GetLocalizedProperties()?.Comment))
                {
                    changedProperties |= ChangedPropertiesFlags.Comment;
                }

                // Two different characteristics with no differing field keep the NoChange state
                // set above.
                if (changedProperties != ChangedPropertiesFlags.None)
                {
                    changeState = ChangeStateEnum.Changed;
                }
            }

            return new ComparedCharacteristic
            {
                SourceCharacteristic = sourceCharacteristic,
                TargetCharacteristic = targetCharacteristic,
                ChangeState = changeState,
                ChangedProperties = changedProperties
            };
        }

        /// <summary>
        /// Folds null to "" before comparing, so (null, "") is equal while ("a", "A") is not,
        /// because string Equals is ordinal and case-sensitive.
        /// </summary>
        private bool EqualsNullIsEmpty(string a, string b)
        {
            return Equals(a ?? "", b ?? "");
        }

        /// <summary>
        /// Pairs old and new characteristics by position with Zip, so both lists must be built in
        /// the same order, and any extra items in the longer list are ignored. Each pair is merged
        /// keeping numbers, with the stamp left at its insert position. A special-category event
        /// and a merge-finished event follow for each pair, and one CharacteristicsUpdatedEvent for
        /// the whole target list comes at the end.
        /// </summary>
        private void MergeTransferredChars(DocumentVersion sourceVersion, List<Characteristic> allSourceCharacteristics, DocumentVersion targetVersion, List<Characteristic> allTargetCharactersitics)
        {
            foreach (var (source, target) in allSourceCharacteristics.Zip(allTargetCharactersitics, Tuple.Create))
            {
                // This MergeCharacteristic overload runs its own database operation and saves it,
                // so each pair is persisted before the next one is merged.
                MergeCharacteristic(source, sourceVersion, target, targetVersion, forceKeepNumber: true, actualView: false, keepStampAtInsertPosition: true, dontTouchNumbers: true);
                _eventAggregator.PublishEvent(new CharacteristicUpdatedSpecialCategoryEvent(target));

                _eventAggregator.PublishEvent(new MergeFinishedEvent(source, sourceVersion, target, targetVersion));
            }

            _eventAggregator.PublishEvent(new CharacteristicsUpdatedEvent(allTargetCharactersitics));
        }

        /// <summary>
        /// Transfers a source characteristic onto a CAD element whose text has changed. The element
        /// text is parsed into a fresh characteristic that takes the original's number, prefix and
        /// postfix. Dependents are rebuilt from the parsed data, then everything is saved, merged
        /// and announced. If the text does not parse into a characteristic, nothing is written and
        /// no event is published.
        /// </summary>
        public void TransferToEditedCadElement(DocumentVersion sourceVersion, DocumentVersion targetVersion, Characteristic sourceCharacteristic, CadElementInfo cadElement)
        {
            var (character, dependentCharacters, isDependent) = BuildupDeps(sourceCharacteristic, sourceVersion, targetVersion);

            if (character == null)
            {
                return;
            }

            // One flag for each independent, lined up with the single-element lists passed on
            // below; true means the independent already exists in the target and must not be added
            // again.
            var isDependentList = new List<bool> { isDependent };

            var textCharacteristic = _dataAnalyzer.GenCharacteristic(cadElement.Text, null);
            var depChars = new List<Characteristic>();

            if (textCharacteristic != null)
            {
                textCharacteristic.CharacteristicNumber = character.CharacteristicNumber;
                textCharacteristic.Prefix = character.Prefix;
                textCharacteristic.Postfix = character.Postfix;

                foreach (var ch in dependentCharacters)
                {
                    // Each new dependent takes the freshly parsed data but keeps its own number,
                    // prefix and postfix, so the dependents follow the edited text.
                    var dc = CreateCharacteristicFromSource(textCharacteristic);
                    dc.Postfix = ch.Postfix;
                    dc.Prefix = ch.Prefix;
                    dc.CharacteristicNumber = ch.CharacteristicNumber;
                    depChars.Add(dc);
                }

                // When the root already exists in the target, that existing characteristic
                // replaces the parsed one as the independent, while the dependents keep the parsed
                // data.
                if (isDependent)
                {
                    textCharacteristic = character;
                }

                // Unless the setting replaces old numbers with new, free numbers are reserved in
                // the target version and written back through the ref lists; the next start number
                // then follows the independent's number, or 1 when it has none.
                if (_settingsManager.Settings.MergedCharacteristicNumber.Value != NumberOptionEnum.ReplaceOldWithNew)
                {
                    var indepCs = new List<Characteristic> { textCharacteristic };
                    var depCs = new List<List<Characteristic>> { depChars };

                    var (independentNumbers, dependentNumbers) = _characteristicLogic.UsedNumbersReserveNextFreeNumber(targetVersion.Id, targetVersion.InspectionPlanVersionId, indepCs, depCs, isDependentList);

                    _characteristicLogic.CharacteristicNumberSetterHelper(independentNumbers, dependentNumbers, ref indepCs, ref depCs);

                    _characteristicLogic.SetNextStartNumber(textCharacteristic.CharacteristicNumber ?? 1);
                }

                // Null referenced objects are dropped before their handles are taken; these
                // handles tie the new characteristics to the edited element in the target.
                var cadReferencedElements = cadElement.ReferencedObjects.Where(o => o != null).Select(o => o.Handle).ToArray();

                AddTargetCharsToDatabase(new List<Characteristic> { textCharacteristic }, new List<List<Characteristic>> { depChars }, targetVersion, handles: new List<string[]> { cadReferencedElements }, indepsAlreadyAdded: isDependentList);

                var oldCharacteristics = new List<Characteristic>();
                var newCharacteristics = new List<Characteristic>();

                // An independent that already exists in the target is not merged again, so only
                // its dependents are paired; the old and new lists are appended in the same order
                // because MergeTransferredChars pairs them by position.
                if (!isDependent)
                {
                    oldCharacteristics.Add(character);
                    newCharacteristics.Add(textCharacteristic);
                }
                oldCharacteristics.AddRange(dependentCharacters);
                newCharacteristics.AddRange(depChars);

                MergeTransferredChars(sourceVersion, oldCharacteristics, targetVersion, newCharacteristics);

                _eventAggregator.PublishEvent(new TransferFinishedEvent(newCharacteristics, targetVersion));
            }
        }

        /// <summary>
        /// Follows the same flow as the edited case, but the CAD element text is not re-read. The
        /// independent and its dependents are copied field by field from the source, and an
        /// independent already present in the target is reused as it is.
        /// </summary>
        public void TransferToUnchangedCadElement(DocumentVersion sourceVersion, DocumentVersion targetVersion, Characteristic sourceCharacteristic, CadElementInfo cadElement)
        {
            var (character, dependentCharacters, isDependent) = BuildupDeps(sourceCharacteristic, sourceVersion, targetVersion);

            if (character is null)
            {
                return;
            }

            //Handle duplicates
            var oldIndepChar = isDependent ? character : character;

            // When the root already exists in the target, BuildupDeps returned that target
            // characteristic, so it is reused rather than copied and is flagged as already added
            // below.
            var newIndepChar = isDependent ? character : CreateCharacteristicFromSource(character);

            var newDependentChars = new List<Characteristic>();

            foreach (var ch in dependentCharacters)
            {
                var dc = CreateCharacteristicFromSource(ch);

                newDependentChars.Add(dc);
            }

            var cadReferencedElements = cadElement.ReferencedObjects.Where(o => o != null).Select(o => o.Handle).ToArray();

            AddTargetCharsToDatabase(new List<Characteristic> { newIndepChar }, new List<List<Characteristic>> { newDependentChars }, targetVersion, handles: new List<string[]> { cadReferencedElements }, indepsAlreadyAdded: new List<bool> { isDependent });

            var oldCharacteristics = new List<Characteristic>();
            var newCharacteristics = new List<Characteristic>();

            if (!isDependent)
            {
                oldCharacteristics.Add(oldIndepChar);
                newCharacteristics.Add(newIndepChar);
            }
            oldCharacteristics.AddRange(dependentCharacters);
            newCharacteristics.AddRange(newDependentChars);

            MergeTransferredChars(sourceVersion, oldCharacteristics, targetVersion, newCharacteristics);

            _eventAggregator.PublishEvent(new TransferFinishedEvent(newCharacteristics, targetVersion));
        }

        /// <summary>
        /// Finds the root characteristic and the source-version characteristics whose SourceId is
        /// the root's id, dropping those already transferred, meaning a target characteristic has
        /// their id as DirectCompareSourceId. For a duplicate, the root is its source, and if that
        /// root already has a transferred copy in the target, the copy is returned with the flag
        /// true. Otherwise the root is the characteristic itself reloaded by id and the flag is
        /// false. Callers return early on a null root.
        /// </summary>
        private Tuple<Characteristic, List<Characteristic>, bool> BuildupDeps(Characteristic sourceCharacteristic, DocumentVersion sourceVersion, DocumentVersion targetVersion)
        {
            Characteristic root;
            Characteristic targetChar = null;
            List<Characteristic> dependentCharacteristics = null;

            var isInSource = false;
            if (sourceCharacteristic.IsDuplicate)
            {
                // A missing SourceId becomes Guid.Empty through GetValueOrDefault; if no root is
                // found this way, the lookup falls back to the characteristic's own id below.
                root = _characteristicLogic.Get(sourceCharacteristic.SourceId.GetValueOrDefault());
                if (root != null)
                {
                    targetChar = _characteristicLogic.Get(targetVersion).FirstOrDefault(c => c.DirectCompareSourceId == root.Id);
                    if (targetChar != null)
                    {
                        isInSource = true;
                    }
                }
                if (root == null)
                {
                    root = _characteristicLogic.Get(sourceCharacteristic.Id);
                }
            }
            else
            {
                root = _characteristicLogic.Get(sourceCharacteristic.Id);
            }
            if (root != null)
            {
                // Dependents are searched in the source version by SourceId against the root's id.
                dependentCharacteristics = _characteristicLogic.Get(sourceVersion).Where(c => c.SourceId == root.Id).ToList();
            }

            // Iterates backwards so RemoveAt never shifts an index still to be visited;
            // Get(targetVersion) is called anew for each dependent checked.
            for (var i = dependentCharacteristics.Count - 1; i >= 0; i--)
            {
                var currDep = dependentCharacteristics[i];
                if (_characteristicLogic.Get(targetVersion).FirstOrDefault(c => c.DirectCompareSourceId == currDep.Id) != null)
                {
                    dependentCharacteristics.RemoveAt(i);
                }
            }

            // The swap to the target copy happens after the dependent search, so that search still
            // used the source root's id.
            if (isInSource)
            {
                root = targetChar;
            }

            return Tuple.Create(root, dependentCharacteristics, isInSource);
        }

        /// <summary>
        /// Adds new characteristics to the target in one database operation and two passes. The
        /// first pass adds the entities, links each dependent list to its independent by index, and
        /// then assigns numbers. The second pass attaches CAD properties and gives each new
        /// characteristic a sort number after the current maximum, with each independent before its
        /// dependents. indepChars, depChars, handles and indepsAlreadyAdded are parallel lists read
        /// by the same index, so they must have the same length.
        /// </summary>
        private void AddTargetCharsToDatabase(List<Characteristic> indepChars, List<List<Characteristic>> depChars, DocumentVersion targetVersion, List<string[]> handles = null, Point3D clickPos = null, List<bool> indepsAlreadyAdded = null)
        {
            // Without flags, every independent is treated as new and added to the context.
            if (indepsAlreadyAdded == null)
            {
                indepsAlreadyAdded = new List<bool>();
                foreach (var unused in indepChars)
                {
                    indepsAlreadyAdded.Add(false);
                }
            }

            _databaseContextProxy.ExecuteDbOperation(context =>
            {
                var targetCommands = _cadCommandsScoper.Get(targetVersion);

                for (var i = 0; i < indepChars.Count; i++)
                {
                    var indepChar = indepChars[i];
                    var deps = depChars[i];

                    if (!indepsAlreadyAdded[i])
                    {
                        context.Add(indepChar);
                    }
                    context.AddRange(deps);

                    foreach (var dep in deps)
                    {
                        // Dependents are linked even to an independent that was already present,
                        // so they attach to the existing target characteristic; RefindSource is
                        // always ORed in.
                        dep.SourceId = indepChar.Id;
                        dep.Source = indepChar;
                        dep.SourceType |= CharacteristicSourceTypeFlag.RefindSource;
                        // NumberUpdated is set when a dependent shares its independent's number
                        // and cleared otherwise; this runs before numbering below, so it reflects
                        // the copied numbers.
                        if (dep.CharacteristicNumber == indepChar.CharacteristicNumber)
                        {
                            dep.SourceType |= CharacteristicSourceTypeFlag.NumberUpdated;
                        }
                        else
                        {
                            dep.SourceType &= ~CharacteristicSourceTypeFlag.NumberUpdated;
                        }
                    }
                }

                // Numbers are resolved after linking so the numbering helper sees final SourceIds,
                // and CharacteristicNumberSetterHelper writes the results back through the ref
                // lists.
                var (independentNumbers, dependentNumbers) = _characteristicLogic.UsedNumbersAddUnchangedIfPossible(targetVersion.Id, targetVersion.InspectionPlanVersionId, false, indepChars, depChars, indepsAlreadyAdded);

                _characteristicLogic.CharacteristicNumberSetterHelper(independentNumbers, dependentNumbers, ref indepChars, ref depChars);

                // Sort numbers continue after the highest one among the target version's
                // non-deleted characteristics, or start at 1 for an empty version; every
                // SortNumber read must parse as an integer or int.Parse throws. Example: existing
                // 1 to 7 give 8 to a new independent and 9 and 10 to its two dependents.
                var currentMaxSortNumber = context.Characteristics
                    .Include(c => c.ReferencedCadCharacteristics)
                    .Where(c => c.ReferencedCadCharacteristics.Any(r => r.VersionId == targetVersion.Id) && !c.Deleted)
                    .Select(c => int.Parse(c.SortNumber))
                    .MaxOrDefault(0) + 1;

                for (var i = 0; i < indepChars.Count; i++)
                {
                    var indepChar = indepChars[i];
                    var deps = depChars[i];

                    string[] charHandles = null;
                    if (handles != null)
                    {
                        charHandles = handles[i];
                    }

                    if (!indepsAlreadyAdded[i])
                    {
                        // Independents already present keep their CAD properties and sort number;
                        // only new ones get properties and the next sort number.
                        _dataAnalyzer.AddCharacteristicProperties(context, targetCommands, targetVersion, indepChar, charHandles, null, clickPos, "");
                        indepChar.SortNumber = currentMaxSortNumber.ToString(CultureInfo.InvariantCulture);
                        currentMaxSortNumber++;
                    }

                    foreach (var dep in deps)
                    {
                        // Dependents reuse their independent's handles and click position.
                        _dataAnalyzer.AddCharacteristicProperties(context, targetCommands, targetVersion, dep, charHandles, null, clickPos, "");
                        dep.SortNumber = currentMaxSortNumber.ToString(CultureInfo.InvariantCulture);
                        currentMaxSortNumber++;
                    }
                }

                // A single SaveChanges persists all additions, links and numbers together.
                context.SaveChanges();
            });
        }

        /// <summary>
        /// Copies a source characteristic and its untransferred dependents into the target at the
        /// clicked position, then merges each pair. Every copy records its original in
        /// DirectCompareSourceId and keeps the chain id in CompareSourceId, falling back to the
        /// original's own id. Example: a source with an empty CompareSourceId and Id A gives the
        /// copy A, while a source whose CompareSourceId is B gives the copy B, so copies of copies
        /// still point at B.
        /// </summary>
        public void TransferCharacteristic(Characteristic sourceCharacteristic, DocumentVersion sourceVersion, DocumentVersion targetVersion, Point3D clickPos)
        {
            _logger.Trace();

            // The flag from BuildupDeps is discarded, so even when the root returned is a
            // characteristic already in the target, it is copied and added as new.
            var (character, dependentCharacters, _) = BuildupDeps(sourceCharacteristic, sourceVersion, targetVersion);

            if (character == null)
            {
                return;
            }

            var newIndepChar = CreateCharacteristicFromSource(character);
            newIndepChar.DirectCompareSourceId = character.Id;
            newIndepChar.CompareSourceId = character.CompareSourceId.HasValue && character.CompareSourceId.Value != Guid.Empty
                ? character.CompareSourceId
                : character.Id;

            var newDependentChars = new List<Characteristic>();

            foreach (var ch in dependentCharacters)
            {
                var dc = CreateCharacteristicFromSource(ch);
                dc.DirectCompareSourceId = ch.Id;
                dc.CompareSourceId = ch.CompareSourceId.HasValue && ch.CompareSourceId.Value != Guid.Empty
                    ? ch.CompareSourceId
                    : ch.Id;
                newDependentChars.Add(dc);
            }

            // No handles are passed and every independent is treated as new; the click position is
            // forwarded to AddCharacteristicProperties.
            AddTargetCharsToDatabase(new List<Characteristic> { newIndepChar }, new List<List<Characteristic>> { newDependentChars }, targetVersion, clickPos: clickPos);

            var oldCharacteristics = new List<Characteristic> { character };
            oldCharacteristics.AddRange(dependentCharacters);
            var newCharacteristics = new List<Characteristic> { newIndepChar };
            newCharacteristics.AddRange(newDependentChars);

            MergeTransferredChars(sourceVersion, oldCharacteristics, targetVersion, newCharacteristics);
        }

        /// <summary>
        /// Transfers or merges the source characteristic into the target characteristic.
        /// </summary>
        /// <param name="sourceCharacteristic">The source characteristic.</param>
        /// <param name="sourceVersion">The source document version.</param>
        /// <param name="targetCharacteristic">The target characteristic.</param>
        /// <param name="targetVersion">The target document version.</param>
        public void MergeCharacteristic(
            Characteristic sourceCharacteristic,
            DocumentVersion sourceVersion,
            Characteristic targetCharacteristic,
            DocumentVersion targetVersion, bool forceKeepNumber, bool actualView, bool keepStampAtInsertPosition = false, bool dontTouchNumbers = false)
        {
            // Runs the context overload inside its own database operation and saves once it has
            // finished.
            _databaseContextProxy.ExecuteDbOperation(context =>
            {
                MergeCharacteristic(context, sourceCharacteristic, sourceVersion, targetCharacteristic, targetVersion, forceKeepNumber, actualView, keepStampAtInsertPosition, dontTouchNumbers);
                context.SaveChanges();
            });
        }

        /// <summary>
        /// Transfers or merges the source characteristic into the target characteristic.
        /// </summary>
        /// <param name="sourceCharacteristic">The source characteristic.</param>
        /// <param name="sourceVersion">The source document version.</param>
        /// <param name="targetCharacteristic">The target characteristic.</param>
        /// <param name="targetVersion">The target document version.</param>
        public void MergeCharacteristic(
            Data.DatabaseContext.DatabaseContext context,
            Characteristic sourceCharacteristic,
            DocumentVersion sourceVersion,
            Characteristic targetCharacteristic,
            DocumentVersion targetVersion, bool forceKeepNumber, bool actualView, bool keepStampAtInsertPosition = false, bool dontTouchNumbers = false)
        {
            _logger.Trace();
            // Both Ids are required because the two characteristics are reloaded from this context
            // by id; the passed-in instances are used only for their ids.
            if (sourceCharacteristic.Id == Guid.Empty)
            {
                throw new ArgumentException("source Id must not be empty", nameof(sourceCharacteristic));
            }
            if (targetCharacteristic.Id == Guid.Empty)
            {
                throw new ArgumentException("target Id must not be empty", nameof(targetCharacteristic));
            }

            // Reloading through this context means the changes below are made on entities the
            // context tracks, so the caller's SaveChanges persists them.
            var dbSource = GetCharacteristicById(context, sourceCharacteristic.Id);
            var dbTarget = GetCharacteristicById(context, targetCharacteristic.Id);

            // The target takes the source's reference system, category and ICP id, and each target
            // stamp takes the source category's stamp template, or Guid.Empty when the source has
            // no category.
            dbTarget.ReferenceSystem = dbSource.ReferenceSystem;
            dbTarget.SpecialCategoryId = dbSource.SpecialCategoryId;
            foreach (var stamp in dbTarget.Stamps)
            {
                stamp.StampTemplateId = dbSource.SpecialCategory?.StampTemplateId ?? Guid.Empty;
            }
            // The target's localized properties are replaced by one new entry copied from the
            // entry GetLocalizedProperties picks; when the source has none, the target keeps its
            // own.
            if (dbSource.LocalizedProperties.Any())
            {
                var localized = dbSource.GetLocalizedProperties();


                dbTarget.LocalizedProperties = new List<LocalizedCharacteristic>
                {
                    new LocalizedCharacteristic
                    {
                        LanguageCode = localized.LanguageCode,
                        Comment = localized?.Comment,
                        Label = localized?.Label
                    }
                };
            }

            // MergeSource is ORed in, so flags the target already had stay set.
            dbTarget.SourceType |= CharacteristicSourceTypeFlag.MergeSource;
            dbTarget.IcpId = dbSource.IcpId;

            // Tags are synchronised to the source by tag id: target tags absent from the source
            // are removed first, then source tags absent from the target are added.
            RemoveTaggedCharacteristics(dbSource, dbTarget);
            AddTaggedCharacteristics(dbSource, dbTarget);
            // With dontTouchNumbers the characteristic number is left as it is, but the stamp text
            // below is still rewritten from the target's current number.
            if (!dontTouchNumbers)
            {
                UpdateCharacteristicNumber(dbSource, dbTarget, forceKeepNumber);
            }
            UpdateStampNumber(dbSource, dbTarget, forceKeepNumber);
            // The target records the source as its direct origin and takes the source's compare
            // chain id from GetValidOrDefaultCompareSourceId.
            dbTarget.DirectCompareSourceId = dbSource.Id;
            dbTarget.CompareSourceId = dbSource.GetValidOrDefaultCompareSourceId();
            TransferStampPosition(dbSource, dbTarget, sourceVersion, targetVersion, actualView, keepStampAtInsertPosition);
        }

        /// <summary>
        /// Updates the characteristic number if the characteristic is not merged (=forceKeepNumber) and the MergedCharacteristicNumber config is set to set to 'ReplaceOldWithNew'.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="dbTarget">The database target.</param>
        /// <param name="forceKeepNumber">if set to <c>true</c> [force keep number].</param>
        private void UpdateCharacteristicNumber(Characteristic source, Characteristic dbTarget, bool forceKeepNumber)
        {
            // Example: forceKeepNumber true copies the number without setting NumberUpdated;
            // forceKeepNumber false under ReplaceOldWithNew copies it and sets NumberUpdated; any
            // other combination leaves the target number unchanged.
            if (forceKeepNumber || _settingsManager.Settings.MergedCharacteristicNumber.Value == NumberOptionEnum.ReplaceOldWithNew)
            {
                dbTarget.CharacteristicNumber = source.CharacteristicNumber;

                if (!forceKeepNumber)
                {
                    dbTarget.SourceType |= CharacteristicSourceTypeFlag.NumberUpdated;
                }
            }
        }

        /// <summary>
        /// Updates the stamp number.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="dbTarget">The database target.</param>
        /// <param name="forceKeepNumber">if set to <c>true</c> [force keep number].</param>
        private void UpdateStampNumber(Characteristic source, Characteristic dbTarget, bool forceKeepNumber)
        {
            // First throws when either characteristic has no stamp, and only the first stamp of
            // each is handled.
            var sourceStamp = source.Stamps.First();
            var dbTargetStamp = dbTarget.Stamps.First();

            // The stamp compare source id is copied whatever the number setting is.
            dbTargetStamp.CompareSourceId = sourceStamp.GetValidOrDefaultCompareSourceId();

            if (forceKeepNumber || _settingsManager.Settings.MergedCharacteristicNumber.Value == NumberOptionEnum.ReplaceOldWithNew)
            {
                // The stamp text is rebuilt from the target's number, padded to the configured
                // minimum digits, rather than copied from the source stamp.
                dbTargetStamp.Text = dbTarget.StampNumberFull((int)_settingsManager.Settings.MinimumStampNumberDigits);
            }
        }

        /// <summary>
        /// Transfers the stamp position.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="target">The target.</param>
        /// <param name="sourceVersion">The source version.</param>
        /// <param name="targetVersion">The target version.</param>
        /// <param name="actualView">if set to <c>true</c> [actual view].</param>
        /// <param name="keepStampAtInsertPosition">if set to <c>true</c> [keep stamp at insert position].</param>
        private void TransferStampPosition(Characteristic source, Characteristic target, DocumentVersion sourceVersion, DocumentVersion targetVersion, bool actualView, bool keepStampAtInsertPosition)
        {
            _logger.Trace();
            // Tolerance for treating the first value of the raster-import triple as 1.0.
            const double tolerance = 0.00001;
            var sourceCommands = _cadCommandsScoper.Get(sourceVersion);
            var targetCommands = _cadCommandsScoper.Get(targetVersion);

            var sourceWasOldStyleRasterImport = false;
            // CompareIsOldStyleRasterImport is read as exactly three values: the first, when it is
            // 1.0, marks an old-style raster import, and the second and third, halved, can become
            // an X and Y offset below; any other shape is logged and treated as not old style.
            var isOldStyleRasterSourceCollection = sourceCommands.CompareIsOldStyleRasterImport();
            if (isOldStyleRasterSourceCollection != null && isOldStyleRasterSourceCollection.Count == 3)
            {
                if (Math.Abs(isOldStyleRasterSourceCollection.First() - 1.0) < tolerance)
                {
                    sourceWasOldStyleRasterImport = true;
                }
            }
            else
            {
                _logger.Error("TransferStampPosition Couldn\'t deduce if source is oldsyleRasterImport, this shouldn\'t happen");
            }

            // Each stamp is found through the first CAD reference of its first stamp, and without
            // both handles no position is copied; the target side uses First, which throws when
            // the target has no stamps at all.
            var sourceStampHandle = source?.Stamps?.FirstOrDefault()?.ReferencedCadStamps?.FirstOrDefault()?.Handle;
            var targetStampHandle = target?.Stamps?.First()?.ReferencedCadStamps?.FirstOrDefault()?.Handle;
            if (sourceStampHandle == null || targetStampHandle == null)
            {
                _logger.Error("Could not copy position of stamp");
                return;
            }

            var targetWasOldStyleRasterImport = false;
            var isOldStyleRasterTargetCollection = targetCommands.CompareIsOldStyleRasterImport();
            if (isOldStyleRasterTargetCollection != null && isOldStyleRasterTargetCollection.Count == 3)
            {
                if (Math.Abs(isOldStyleRasterTargetCollection.First() - 1.0) < tolerance)
                {
                    targetWasOldStyleRasterImport = true;
                }
            }
            else
            {
                _logger.Error("TransferStampPosition Couldn\'t deduce if target is oldsyleRasterImport, this shouldn\'t happen");
            }

            var sourceStamp = sourceCommands.GetCadStamp(sourceStampHandle);

            // With keepStampAtInsertPosition the target stamp's destination stays put and its
            // center takes the source's center-to-destination offset. Example: source center
            // (10,5,0), source destination (4,5,0) and target destination (20,0,0) give the target
            // center (26,0,0).
            if (keepStampAtInsertPosition)
            {
                var targetStamp = targetCommands.GetCadStamp(targetStampHandle);
                var sourceDelta = sourceStamp.Center - sourceStamp.Destination;
                // Custom view extents move by the distance between the target and source
                // destinations; without custom extents both are cleared to null.
                var targetDelta = targetStamp.Destination - sourceStamp.Destination;
                targetCommands.ModifyCadStamp(new CadStamp
                {
                    Handle = targetStampHandle,
                    Center = targetStamp.Destination + sourceDelta,
                    Destination = targetStamp.Destination,
                    ViewExtentsMin = sourceStamp.IsCustomViewExtents ? sourceStamp.ViewExtentsMin + targetDelta : null,
                    ViewExtentsMax = sourceStamp.IsCustomViewExtents ? sourceStamp.ViewExtentsMax + targetDelta : null
                });
            }
            else
            {
                Point3D extraDelta;
                // Otherwise the source center, destination and custom extents are copied and moved
                // by one offset. With actualView it is the difference of the active view positions
                // with Z zeroed. When only the source was an old-style raster import it is half
                // the second and third raster values, so values (1, 200, 100) give (100, 50, 0).
                // In all other cases it is zero.
                if (actualView)
                {
                    var sourceActiveViewPosition = sourceCommands.ViewerGetActiveViewPosition();
                    extraDelta = targetCommands.ViewerGetActiveViewPosition() - sourceActiveViewPosition;
                    extraDelta.Z = 0;
                }
                else if (sourceWasOldStyleRasterImport && !targetWasOldStyleRasterImport)
                {
                    extraDelta = new Point3D(isOldStyleRasterSourceCollection.ElementAt(1) / 2, isOldStyleRasterSourceCollection.ElementAt(2) / 2, 0);
                }
                else
                {
                    extraDelta = new Point3D(0, 0, 0);
                }

                targetCommands.ModifyCadStamp(new CadStamp
                {
                    Handle = targetStampHandle,
                    Center = sourceStamp.Center + extraDelta,
                    Destination = sourceStamp.Destination + extraDelta,
                    ViewExtentsMin = sourceStamp.IsCustomViewExtents ? sourceStamp.ViewExtentsMin + extraDelta : null,
                    ViewExtentsMax = sourceStamp.IsCustomViewExtents ? sourceStamp.ViewExtentsMax + extraDelta : null
                });
            }
        }

        /// <summary>
        /// Removals are collected into an array first because removing from TaggedCharacteristics
        /// while enumerating that collection would invalidate the enumeration.
        /// </summary>
        private static void RemoveTaggedCharacteristics(Characteristic dbSource, Characteristic dbTarget)
        {
            var removedTags = dbTarget.TaggedCharacteristics
                .Where(targetT => dbSource.TaggedCharacteristics.All(sourceT => sourceT.CharacteristicTagId != targetT.CharacteristicTagId))
                .ToArray();

            foreach (var tagged in removedTags)
            {
                dbTarget.TaggedCharacteristics.Remove(tagged);
            }
        }

        /// <summary>
        /// New link objects carrying only the tag id are added instead of the source's own link
        /// objects; null entries in the source are skipped.
        /// </summary>
        private static void AddTaggedCharacteristics(Characteristic dbSource, Characteristic dbTarget)
        {
            foreach (var tagged in dbSource.TaggedCharacteristics.WhereNotNull())
            {
                if (dbTarget.TaggedCharacteristics.All(t => t.CharacteristicTagId != tagged.CharacteristicTagId))
                {
                    var newTagged = new TaggedCharacteristic { CharacteristicTagId = tagged.CharacteristicTagId };
                    dbTarget.TaggedCharacteristics.Add(newTagged);
                }
            }
        }

        /// <summary>
        /// Bulk transfer: the target CAD finds characteristics equal to those in the source
        /// drawing, and those not yet in the target, by handle and by DirectCompareSourceId, are
        /// copied. Optionally, source characteristics without CAD elements are copied too. All
        /// database and CAD changes run inside one database transaction and one CAD transaction,
        /// which are committed together or dropped on an exception. The finished and progress
        /// events are raised in every case.
        /// </summary>
        public void Transfer(DocumentVersion sourceVersion, DocumentVersion targetVersion, bool actualView, bool includeFreeCharacteristics)
        {
            var targetCommands = _cadCommandsScoper.Get(targetVersion);
            var sourceCommands = _cadCommandsScoper.Get(sourceVersion);

            _eventAggregator.PublishEvent(new ProgramProgressStartEvent("Progress_TransferCharacteristics"));

            var newCharacteristics = new List<(Characteristic old, Characteristic @new, RefoundCharacteristic refoundChar, bool canSave)>();
            try
            {
                var originalDb = sourceCommands.Context.CadDocument;

                // Matching runs against the source drawing's native database before any
                // transaction is opened.
                var refounds = targetCommands.CompareFindEqualCharacterisitics(originalDb.NativeDatabasePtr, actualView);

                _databaseContextProxy.ExecuteDbOperation(context =>
                {
                    // An already open transaction is reported to the user and the transfer stops
                    // without changes; the finally block still raises the finished events, with an
                    // empty list.
                    if (context.Database.CurrentTransaction != null)
                    {
                        var errorMessage = _localization.GetLocalizedStringFromResource("UIResources", "TransactionAlreadyActive");
                        _dialogService.ShowNotification(errorMessage, "Transfer", MessageBoxButtonEnum.Yes, MessageBoxImage.Warning, null, null);
                        return;
                    }

                    // The database transaction opens before the CAD one; on an exception only the
                    // CAD transaction is aborted explicitly, and the uncommitted database
                    // transaction rolls back when disposed.
                    using var trans = context.Database.BeginTransaction();
                    targetCommands.StartTransaction(System.Threading.CancellationToken.None);

                    // Handles already used by target characteristics; a match that reuses any of
                    // them is not transferred.
                    var targetHandles = targetCommands.GetCadCharacteristics().SelectMany(s => s.ReferencedElements).ToList();
                    try
                    {
                        // The query is not materialised, so each enumeration below, the version
                        // split here and the sort-number query later, runs against the database
                        // again.
                        var allCharacteristics = context.Characteristics.Include(c => c.ReferencedCadCharacteristics).Include(c => c.LocalizedProperties).Include(c => c.TaggedCharacteristics).ThenInclude(t => t.CharacteristicTag).Include(c => c.SpecialCategory).ThenInclude(s => s.LocalizedProperties).Include(c => c.Stamps).ThenInclude(s => s.ReferencedCadStamps).Include(c => c.Class).ThenInclude(clas => clas.LocalizedProperties).Where(c => c.Deleted == false);

                        var allSourceChars = new List<Characteristic>();
                        var allTargetChars = new List<Characteristic>();

                        foreach (var characteristic in allCharacteristics)
                        {
                            // Each characteristic is assigned to a version by its first CAD
                            // reference only; those of other versions or without references are
                            // ignored.
                            var data = characteristic.ReferencedCadCharacteristics.FirstOrDefault()?.VersionId;
                            if (data == sourceVersion.Id)
                            {
                                allSourceChars.Add(characteristic);
                            }
                            else if (data == targetVersion.Id)
                            {
                                allTargetChars.Add(characteristic);
                            }
                        }

                        // The progress total assumes three passes of refounds.Count steps: the
                        // matching loop and two loops over newCharacteristics.
                        var nrUnequal = refounds.Count * 3;
                        var nrUnequalCurr = 0;

                        foreach (var refound in refounds)
                        {
                            _eventAggregator.PublishEvent(new ProgramProgressIncrementEvent(nrUnequalCurr++, nrUnequal));

                            // Only matches for source-version characteristics are considered, and
                            // one already transferred, meaning a target has it as
                            // DirectCompareSourceId, is skipped.
                            if (allSourceChars.FindIndex(c => c.Id == refound.CharacteristicId) != -1)
                            {
                                // Except removes the target's handles and also repeated ones, so
                                // the count stays the same only if no handle is already used in
                                // the target and none repeats.
                                if (refound.Handles.Except(targetHandles).Count() == refound.Handles.Count() &&
                                allTargetChars.FindIndex(c => c.DirectCompareSourceId == refound.CharacteristicId) == -1)
                                {
                                    var sourceChar = allSourceChars.Find(c => c.Id == refound.CharacteristicId);
                                    if (sourceChar != null)
                                    {
                                        var refoundChar = CreateCharacteristicFromSource(sourceChar);
                                        newCharacteristics.Add((sourceChar, refoundChar, refound, canSave: true));
                                    }
                                }
                            }
                        }

                        // Free characteristics are those whose CAD entry has no referenced
                        // elements; each is copied only if not yet transferred, its stamp still
                        // exists in the source drawing and, with actualView, that stamp is
                        // visible.
                        if (includeFreeCharacteristics)
                        {
                            // Free chars
                            var activeCadChars = sourceCommands.GetCadCharacteristics();
                            var visibleStamps = sourceCommands.CharacteristicStampGetVisibleIds();

                            var cadFreeCharGuids = activeCadChars.Where(cc => cc.ReferencedElements.IsNullOrEmpty()).Select(cc => cc.Guid);

                            var sourceFreeChars =
                                allSourceChars.Where(c => cadFreeCharGuids.Any(g => g == c.Id))
                                .Where(c => allTargetChars.All(t => t.DirectCompareSourceId != c.Id));

                            //skip if stamp doesnt exist anymore
                            var stampsOnSource = sourceCommands.GetCadStamps();
                            foreach (var char_ in sourceFreeChars)
                            {
                                var handle = char_.Stamps.FirstOrDefault()?.ReferencedCadStamps.FirstOrDefault()?.Handle;
                                if (string.IsNullOrEmpty(handle))
                                {
                                    continue;
                                }

                                // SingleOrDefault throws if two source stamps share the same
                                // handle.
                                var correspondingStamp = stampsOnSource.SingleOrDefault(cs => cs.Handle == handle);
                                if (correspondingStamp == null)
                                {
                                    continue;
                                }

                                //if option actual view is checked, only diplay free char that are in the actual view
                                if (actualView && !visibleStamps.Contains(handle))
                                {
                                    continue;
                                }

                                var refoundChar = CreateCharacteristicFromSource(char_);
                                newCharacteristics.Add((char_, refoundChar, null, canSave: true));
                            }
                        }

                        // Sort numbers continue after the target's current maximum, or start at 1;
                        // as in AddTargetCharsToDatabase, every SortNumber read must parse as an
                        // integer.
                        var currentMaxSortNumber = allCharacteristics
                            .Where(c => c.ReferencedCadCharacteristics.Any(r => r.VersionId == targetVersion.Id))
                            .Select(c => int.Parse(c.SortNumber))
                            .MaxOrDefault(0) + 1;

                        // Copies are numbered in the order of their originals' sort numbers, so
                        // the target keeps the source sequence. Example: originals sorted 3, 1 and
                        // 2 with a target maximum of 10 give the copies of 1, 2 and 3 the sort
                        // numbers 11, 12 and 13.
                        var newTargetCharacteristics = newCharacteristics.OrderBy(n => n.old.SortNumberAsDecimal).Select(nC => nC.@new).ToList();

                        foreach (var q in newTargetCharacteristics)
                        {
                            q.Id = Guid.NewGuid();
                            q.SortNumber = currentMaxSortNumber.ToString(CultureInfo.InvariantCulture);
                            currentMaxSortNumber++;
                        }

                        //We set the id here, so we don't need to query the database again in "AddCharacteristicProperties" to determine the root id
                        context.AddRange(newTargetCharacteristics);

                        foreach (var (_, refoundChar, refoundCharCad, canSave) in newCharacteristics)
                        {
                            _eventAggregator.PublishEvent(new ProgramProgressIncrementEvent(nrUnequalCurr++, nrUnequal));

                            // Matches pass their handles and viewports, while free characteristics
                            // have no refound entry and pass null for both.
                            _dataAnalyzer.AddCharacteristicProperties(context, targetCommands, targetVersion, refoundChar, refoundCharCad?.Handles, refoundCharCad?.Viewports, null, "");
                        }

                        // DirectCompareSourceId is set here, after AddCharacteristicProperties;
                        // the duplicate fix-up below relies on it to find the copy made from a
                        // given original.
                        foreach (var nC in newCharacteristics)
                        {
                            var oldChar = nC.old;
                            nC.@new.DirectCompareSourceId = oldChar.Id;
                        }

                        var sourceIdsInCurrentBatch = new List<Guid>();
                        //before partitioning deps we have to fix dups so the source ids match
                        foreach (var currTargetChar in newTargetCharacteristics.ToList())
                        {
                            // Iterating a snapshot lets the loop append to
                            // newTargetCharacteristics. A copied duplicate still points at its
                            // original's source and is redirected to the copy of that source made
                            // in this batch. Failing that, it goes to a copy already in the
                            // target, which is pulled into the batch and flagged. Failing both, it
                            // becomes independent.
                            if (currTargetChar.IsDuplicate)
                            {
                                var oldCause = newTargetCharacteristics.Find(x => x.DirectCompareSourceId == currTargetChar.SourceId);
                                if (oldCause != null)
                                {
                                    currTargetChar.SourceId = oldCause.Id;
                                    currTargetChar.Source = oldCause;
                                }
                                else
                                {
                                    var newCause = allTargetChars.Find(c => c.DirectCompareSourceId == currTargetChar.SourceId);
                                    if (newCause != null)
                                    {
                                        currTargetChar.SourceId = newCause.Id;
                                        currTargetChar.Source = newCause;
                                        // The flag list built from these ids is passed where
                                        // AddTargetCharsToDatabase passes indepsAlreadyAdded,
                                        // marking this independent as already present in the
                                        // target.
                                        sourceIdsInCurrentBatch.Add(newCause.Id);
                                        //if read in target char as independent, add them to this batch too
                                        newTargetCharacteristics.Add(newCause);
                                    }
                                    else
                                    {
                                        //NOTE: If not there already, then how it was detected as an dup? Because of an error in the data base!
                                        //We fix the inconsitency by turning the dup into an indep

                                        currTargetChar.SourceId = null;
                                        currTargetChar.Source = null;
                                        currTargetChar.SourceType &= ~CharacteristicSourceTypeFlag.NumberUpdated;
                                        currTargetChar.SourceType &= ~CharacteristicSourceTypeFlag.RefindSource;
                                    }
                                }
                            }
                        }

                        // Splits the batch into independents and their dependent groups; the flags
                        // built below line up with independentCharacteristics by index.
                        var (independentCharacteristics, dependentCharacteristics) = _characteristicLogic.PartitionDepCharacteristicsDeps(newTargetCharacteristics);

                        var sourceIdsInCurrentBatchBools = new List<bool>();
                        foreach (var indChar in independentCharacteristics)
                        {
                            if (sourceIdsInCurrentBatch.Contains(indChar.Id))
                            {
                                sourceIdsInCurrentBatchBools.Add(true);
                            }
                            else
                            {
                                sourceIdsInCurrentBatchBools.Add(false);
                            }
                        }

                        var (independentNumbers, dependentNumbers) = _characteristicLogic.UsedNumbersAddUnchangedIfPossible(targetVersion.Id, targetVersion.InspectionPlanVersionId, false, independentCharacteristics, dependentCharacteristics, sourceIdsInCurrentBatchBools);

                        _characteristicLogic.CharacteristicNumberSetterHelper(independentNumbers, dependentNumbers, ref independentCharacteristics, ref dependentCharacteristics);

                        // Saves the new characteristics and their numbers before merging, because
                        // MergeCharacteristic reloads both sides by id with a query, and a query
                        // only finds rows already written to the database.
                        context.SaveChanges();

                        //After CharacteristicNumberSetterHelper() is called, we can save the chars

                        foreach (var (old, @new, refoundChar, canSave) in newCharacteristics)
                        {
                            _eventAggregator.PublishEvent(new ProgramProgressIncrementEvent(nrUnequalCurr++, nrUnequal));

                            // Merging keeps the numbers just assigned and places stamps by
                            // actualView or the raster offset, never at the insert position.
                            MergeCharacteristic(context, old, sourceVersion, @new, targetVersion, forceKeepNumber: true, actualView, keepStampAtInsertPosition: false, dontTouchNumbers: true);
                        }
                        context.SaveChanges();

                        // The database commit comes before the CAD transaction ends; a failure in
                        // EndTransaction reaches the catch block after the database data is
                        // already committed.
                        trans.Commit();
                        targetCommands.EndTransaction();
                    }
                    catch (Exception)
                    {
                        targetCommands.AbortTransaction();
                        // Clearing the list makes the finally block report an empty transfer after
                        // a failure.
                        newCharacteristics.Clear();
                        throw;
                    }
                });
            }
            finally
            {
                RaiseTransferFinishedEvent(targetVersion, newCharacteristics.Select(nC => nC.@new).ToList());
                _eventAggregator.PublishEvent(new ProgramProgressFinishedEvent());
            }
        }

        /// <summary>
        /// Copies the data fields only. Id, stamps, tags, localized properties and compare source
        /// ids are left unset. SortNumber "9999" is a placeholder that callers overwrite. The CAD
        /// references are left to AddCharacteristicProperties, so the source keeps its own.
        /// </summary>
        private static Characteristic CreateCharacteristicFromSource(Characteristic sourceCharacteristic)
        {
            // Deleted and SourceType are copied unchanged, and SourceId still points at the
            // original's root until a caller relinks it, as AddTargetCharsToDatabase and the
            // duplicate fix-up in Transfer do.
            return new Characteristic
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
        /// Publishes nothing when either argument is null; an empty list is still published.
        /// </summary>
        private void RaiseTransferFinishedEvent(DocumentVersion documentVersion, ICollection<Characteristic> characteristics)
        {
            if (documentVersion != null && characteristics != null)
            {
                var se = new TransferFinishedEvent(characteristics, documentVersion);
                _eventAggregator.PublishEvent(se);
            }
        }

        /// <summary>
        /// Returns null for a null context and for an unknown or empty id; MergeCharacteristic uses
        /// the result without a null check.
        /// </summary>
        private static Characteristic GetCharacteristicById(Data.DatabaseContext.DatabaseContext context, Guid id)
        {
            if (context == null)
            {
                return null;
            }

            //Eager loading explicitly here, because lazy loading does not work (most times) with "detached" Entities

            return context.Characteristics
                .Include(c => c.ReferencedCadCharacteristics)
                .Include(c => c.LocalizedProperties)
                .Include(c => c.TaggedCharacteristics)
                    .ThenInclude(t => t.CharacteristicTag)
                .Include(c => c.SpecialCategory)
                    .ThenInclude(s => s.LocalizedProperties)
                .Include(c => c.Stamps)
                    .ThenInclude(s => s.ReferencedCadStamps)
                .Include(c => c.Class)
                    .ThenInclude(clas => clas.LocalizedProperties)
                .FirstOrDefault(c => c.Id == id && !c.Id.Equals(Guid.Empty));
        }
    }
}
