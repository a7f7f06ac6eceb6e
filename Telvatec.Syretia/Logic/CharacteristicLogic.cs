/*
 * Keeps an in-memory registry of characteristic numbers (prefix, number, postfix) that are in use,
 * each tied to a characteristic, a document version and an inspection plan version, and hands out
 * free numbers from it. The registry is rebuilt per project from the database, trimmed when a
 * document version or characteristic goes away, and checked against when characteristics are
 * added. The reservation methods lock _usedNumbersLock, search upward from a start number or
 * through ".n" postfixes until nothing clashes, then append the new entries. The overload without
 * a start number also advances the shared start number held by the number service. Most mutating
 * paths end with UsedNumbersDebugValidityCheck, which throws on incomplete entries or on a
 * repeated number sharing an inspection plan.
 */
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.CrossCutting.Settings;
using Telvatec.Syretia.Data.DatabaseContext;
using Telvatec.Syretia.Logic.CadCommands.Contract;
using Telvatec.Syretia.Logic.DataAnalyzer;
using Telvatec.Syretia.Logic.DataClasses;
using Telvatec.Syretia.Logic.Events;
using Telvatec.Syretia.Ui.Interactivity.Contract;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telvatec.Syretia.Logic
{
    public partial class CharacteristicLogic : ICharacteristicLogic,
        ISubscriber<DocumentVersionDeletedEvent>,
        ISubscriber<CharacteristicsAddedEvent>
    {
        #region internal fields

        private readonly ICadCommandsScoper _cadCommandsScoper;
        private readonly ICharacteristicCreatorFillProperties _characteristicCreatorFillProperties;
        private readonly ICharacteristicNumberService _characteristicNumberService;
        private readonly IEventAggregator _eventAggregator;
        private readonly ILogging _logger;
        private readonly ISettingsManager _settingsManager;
        private readonly IDialogService _dialogService;
        private readonly ILocalization _localization;
        private readonly DatabaseContextProxy _databaseContextProxy;
        private readonly SelectionService _selectionService;

        #endregion

        #region extern fields

        /// <summary>
        /// Registry of every reserved number. Entries carry the characteristic id, document version
        /// id and inspection plan id, so a number can be looked up or released by any of them.
        /// </summary>
        private readonly List<UsedNumberEntry> _usedNumbers = new List<UsedNumberEntry>();
        /// <summary>
        /// Guards _usedNumbers across the reservation, removal and check methods. A reservation's
        /// search and its append run under one lock so two callers cannot take the same free
        /// number.
        /// </summary>
        private readonly object _usedNumbersLock = new object();
        private readonly UniqueNumberEqualityComparer _uniqueNumberEqualityComparer = new UniqueNumberEqualityComparer();
        private readonly CharacteristicByIdComparer _characteristicByIdComparer = new CharacteristicByIdComparer();

        #endregion

        #region constructors

        public CharacteristicLogic(ILogging logger,
            IEventAggregator eventAggregator,
            ICadCommandsScoper cadCommandsScoper,
            ICharacteristicCreatorFillProperties characteristicCreatorFillProperties,
            ICharacteristicNumberService characteristicNumberService,
            ISettingsManager settingsManager,
            SelectionService selectionService,
            DatabaseContextProxy databaseContextProxy,
            IDialogService dialogService,
            ILocalization localization)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _eventAggregator = eventAggregator ?? throw new ArgumentNullException(nameof(eventAggregator));
            // Subscribing here routes DocumentVersionDeletedEvent and CharacteristicsAddedEvent to
            // the two OnEventHandler overloads below, which keep the registry in step with the
            // documents.
            _eventAggregator.SubscribeEvent(this);
            _cadCommandsScoper = cadCommandsScoper ?? throw new ArgumentNullException(nameof(cadCommandsScoper));
            _characteristicCreatorFillProperties = characteristicCreatorFillProperties ?? throw new ArgumentNullException(nameof(characteristicCreatorFillProperties));
            _characteristicNumberService = characteristicNumberService ?? throw new ArgumentNullException(nameof(characteristicNumberService));
            _databaseContextProxy = databaseContextProxy ?? throw new ArgumentNullException(nameof(databaseContextProxy));
            _settingsManager = settingsManager ?? throw new ArgumentNullException(nameof(settingsManager));
            _selectionService = selectionService;
            _dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
            _localization = localization;
        }
        #endregion
        /// <summary>
        /// Moves the shared start number one increment past the largest existing number. For
        /// example, largestOld 40 with an increment setting of 10 makes the next reservation search
        /// start at 50.
        /// </summary>
        public void SetNextStartNumber(int largestOld)
        {
            int m = _settingsManager.Settings.DefaultStampIncrementSetting.Value;
            _characteristicNumberService.StartNumber = largestOld + m;
        }

        /// <summary>
        /// Releases every number held by the deleted document version. A null event or a null
        /// version is ignored, so the registry is left unchanged.
        /// </summary>
        public void OnEventHandler(DocumentVersionDeletedEvent e)
        {
            if (e == null)
            {
                return;
            }
            if (e.DeletedDocumentVersion == null)
            {
                return;
            }

            UsedNumberRemoveDocVersion(e.DeletedDocumentVersion.Id);

            UsedNumbersDebugValidityCheck();
        }

        /// <summary>
        /// Checks that each added characteristic that has a number already has a matching entry in
        /// the same inspection plan, since numbers are meant to be reserved before characteristics
        /// are added. Characteristics without a number are skipped.
        /// </summary>
        public void OnEventHandler(CharacteristicsAddedEvent e)
        {
            lock (_usedNumbersLock)
            {
                List<UsedNumberEntry> addedUNE =
                    e.AddedCharacteristics.Where(currCharacteristic =>
                        currCharacteristic.CharacteristicNumber.HasValue).Select(currCharacteristic =>
                    {
                        return new UsedNumberEntry(currCharacteristic.Prefix,
                            currCharacteristic.CharacteristicNumber.GetValueOrDefault(-1),
                            currCharacteristic.Postfix, currCharacteristic.Id, e.DocumentVersion.Id, Guid.Empty);
                    }).ToList();
                List<UsedNumberEntry> forAdding = new List<UsedNumberEntry>();
                foreach (UsedNumberEntry currAddUNE in addedUNE)
                {
                    // The entries are built with an empty plan id, so the plan version id is
                    // filled in before the lookup. The lookup with true only matches entries in
                    // that same inspection plan.
                    currAddUNE.inspectionPlanId = e.DocumentVersion.InspectionPlanVersionId;
                    if (!UsedNumberExists(currAddUNE, true))
                    {
                        throw new Exception("Characteristic was added aside from usedNumbers");
                    }
                }

                UsedNumbersAdd(forAdding.ToList());
            }
            UsedNumbersDebugValidityCheck();
        }

        /// <summary>
        /// Resets the used numbers for every characteristic in the selected project
        /// </summary>
        public void ResetUsedNumbersForProject(Project project)
        {
            // The registry is emptied first, so a null project or one without plan versions leaves
            // no numbers reserved at all.
            _usedNumbers.Clear();

            if (project?.InspectionPlanVersions == null)
            {
                return;
            }

            // Loads all non-deleted characteristics in one query, without change tracking,
            // together with their CAD references and stamps. Each document version then filters
            // this list in memory instead of querying again.
            List<Characteristic> allChars = _databaseContextProxy.ExecuteDbFunc(context =>
                context.Characteristics
                    .AsNoTracking()
                    .Include(x => x.ReferencedCadCharacteristics)
                    .Include(x => x.Stamps)
                    .Where(x => x.Deleted == false)
                    .ToList());

            foreach (InspectionPlanVersion currPlanVer in project.InspectionPlanVersions)
            {
                foreach (DocumentVersion docVer in currPlanVer.DocumentVersions)
                {
                    // A characteristic belongs to a document version when at least one of its
                    // non-deleted CAD references points at that version's id.
                    List<Characteristic> charsOfDocVer =
                        allChars.Where(x =>
                            x.ReferencedCadCharacteristics.Any(y => (y.VersionId == docVer.Id) && (!y.Deleted)))
                            .ToList();
                    InitUsedNumberDocVersion(docVer, charsOfDocVer);
                }
            }
            UsedNumbersDebugValidityCheck();
        }

        /// <summary>
        /// Sucht nach allen geamrkten Zahlen in einem Inspection Plan.
        /// Auch die sind geblockt die an Charakteristiken hängen
        /// </summary>
        /// <param name="docOrInspectionPlanVersionId"></param>
        /// <returns></returns>
        public ICollection<UniqueNumber> UsedNumbersGetUsedNumbers(Guid docOrInspectionPlanVersionId)
        {
            // The id is compared with both the document version id and the inspection plan id. So
            // passing a plan id returns the numbers of all its document versions, and passing a
            // document version id returns only that version's numbers.
            return _usedNumbers.Where(currUn =>
            { return (currUn.docVerId == docOrInspectionPlanVersionId) || (currUn.inspectionPlanId == docOrInspectionPlanVersionId); })
                .Select(currUn => currUn.uniqueNumber).ToList();
        }

        /// <summary>
        /// Prefix and postfix are compared with null treated like an empty string, so a null prefix
        /// matches "". If no entry has this prefix and postfix, Max on the empty sequence throws
        /// InvalidOperationException.
        /// </summary>
        public int GetLastUsedNumber(string prefix, string postfix)
        {
            return _usedNumbers.Where(u => UniqueNumberEqualityComparer.EqualsWithNullAsEmpty(u.uniqueNumber.Prefix, prefix) &&
                                           UniqueNumberEqualityComparer.EqualsWithNullAsEmpty(u.uniqueNumber.Postfix, postfix))
                .Select(u => u.uniqueNumber.Number).Max();
        }

        /// <summary>
        /// Never returns false; the result is either true or an exception. The check runs on a
        /// sorted copy, so the registry itself is never reordered.
        /// </summary>
        public bool UsedNumbersDebugValidityCheck(bool allowSameNumberInDifferentInspectionPlan = true)
        {
            lock (_usedNumbersLock)
            {
                List<UsedNumberEntry> tmpList = new List<UsedNumberEntry>();
                tmpList.AddRange(_usedNumbers);
                tmpList.Sort();
                UniqueNumber expectNewNumber = null;
                List<Guid> givenIPlans = new List<Guid>();
                foreach (UsedNumberEntry currUNE in tmpList)
                {
                    // Every entry must have a number and non-empty document version, inspection
                    // plan and characteristic ids. This also fails for entries built with
                    // Guid.Empty as plan id that were never completed.
                    if ((currUNE.uniqueNumber == null) || (currUNE.docVerId == Guid.Empty) ||
                        (currUNE.inspectionPlanId == Guid.Empty) || (currUNE.charId == Guid.Empty))
                    {
                        throw new Exception("UsedNumbers is invalid");
                    }
                    // Each run of consecutive entries with the same number is tracked. The first
                    // entry of a run resets the list of inspection plans seen for that number.
                    if ((expectNewNumber == null) || (!(expectNewNumber == currUNE.uniqueNumber)))
                    {
                        givenIPlans.Clear();
                        expectNewNumber = currUNE.uniqueNumber;
                        givenIPlans.Add(currUNE.inspectionPlanId);
                    }
                    else
                    {
                        // A second entry with the same number is only tolerated when the flag
                        // allows it and the entry comes from an inspection plan not yet seen in
                        // this run. So the same number twice in one plan always throws.
                        if (!allowSameNumberInDifferentInspectionPlan)
                        {
                            throw new Exception("UsedNumbers is invalid");
                        }
                        if (givenIPlans.Contains(currUNE.inspectionPlanId))
                        {
                            throw new Exception("UsedNumbers is invalid");
                        }
                        expectNewNumber = currUNE.uniqueNumber;
                        givenIPlans.Add(currUNE.inspectionPlanId);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Appends the given entries as they are, without checking them for clashes first; the
        /// validity check afterwards throws if they break the registry's rules.
        /// </summary>
        protected void UsedNumbersAdd(List<UsedNumberEntry> numbers)
        {
            lock (_usedNumbersLock)
            {
                _usedNumbers.AddRange(numbers);
            }

            UsedNumbersDebugValidityCheck();
        }

        /// <summary>
        /// Returns the UsedNumbers entry for a given charGuid
        /// </summary>
        /// <param name="characteristicGuid">Characteristic ID</param>
        /// <returns>The complete entry in the UsedNumbers list of the given characteristic</returns>
        public UsedNumberEntry UsedNumberGetUsedNumberEntry(Guid characteristicGuid)
        {
            // Returns the first entry for the characteristic, or null when it holds no number. A
            // characteristic with several entries yields only the first one.
            return _usedNumbers.FirstOrDefault(x => x.charId == characteristicGuid);
        }

        /// <summary>
        /// Returns true as soon as any one entry clashes, which is what the block reservations use
        /// to decide whether a whole group must move. A null ignore list is treated as empty.
        /// </summary>
        public bool UsedNumberAnyExists(List<UsedNumberEntry> numbers, bool checkSameInspectionplanVersionOnly = false, ICollection<Guid> charIdsToIgnore = null)
        {
            if (charIdsToIgnore == null)
            {
                charIdsToIgnore = new List<Guid>();
            }

            foreach (UsedNumberEntry currEnt in numbers)
            {
                if (UsedNumberExists(currEnt, checkSameInspectionplanVersionOnly, charIdsToIgnore))
                {
                    return true;
                }
            }

            return false;
        }
        public bool UsedNumberExists(UsedNumberEntry number, bool checkSameInspectionplanVersionOnly = false, ICollection<Guid> charIdsToIgnore = null)
        {
            if (charIdsToIgnore == null) charIdsToIgnore = new List<Guid>();
            // With the flag set, only entries in the same inspection plan count as clashes, and
            // entries of the ignored characteristics are skipped.
            if (checkSameInspectionplanVersionOnly)
            {
                return _usedNumbers.Where((currEnt) => { return currEnt.uniqueNumber == number.uniqueNumber && currEnt.inspectionPlanId == number.inspectionPlanId && (!charIdsToIgnore.Contains(currEnt.charId)); }).Any();
            }
            // With no ignore list, the lookup relies on the entry type's own equality through
            // List.Contains rather than comparing only the numbers.
            if (charIdsToIgnore.IsNullOrEmpty())
            {
                return _usedNumbers.Contains(number);
            }

            // With an ignore list, a number counts as used in any inspection plan, except where it
            // belongs to an ignored characteristic.
            return _usedNumbers.Where((currEnt) => { return currEnt.uniqueNumber == number.uniqueNumber && (!charIdsToIgnore.Contains(currEnt.charId)); }).Any();
        }

        /// <summary>
        /// Gives each characteristic id the next free number counting from startNumber in steps of
        /// increment, using one prefix and postfix for all. For example, start 10 and increment 5
        /// with 10 already taken gives 15 to the first id, and the search for the next id starts at
        /// 20.
        /// </summary>
        public List<UniqueNumber> UsedNumbersReserveNewEntries(int startNumber, int increment, string prefix, string postfix, Guid docVerId, Guid planVerId, List<Guid> CharIds, bool allowSameNumberInDifferentInspectionPlan = false)
        {
            List<UniqueNumber> ret = new List<UniqueNumber>();
            int newNumberToCheck = startNumber;
            lock (_usedNumbersLock)
            {
                foreach (var charId in CharIds)
                {
                    // The flag is passed as the same-plan-only switch, so when true a number taken
                    // only in other inspection plans is treated as free.
                    var currUn = new UsedNumberEntry(prefix, newNumberToCheck, postfix, charId, docVerId, planVerId); while (UsedNumberExists(currUn, allowSameNumberInDifferentInspectionPlan))
                    {
                        newNumberToCheck = newNumberToCheck + increment;
                        currUn.uniqueNumber.Number = newNumberToCheck;
                    }
                    // The entry is appended inside the lock, right after its search, so the next
                    // id's search sees it as taken.
                    ret.Add(currUn.uniqueNumber); _usedNumbers.Add(currUn);
                    newNumberToCheck = newNumberToCheck + increment;
                }
            }
            UsedNumbersDebugValidityCheck();
            return ret;
        }

        /// <summary>
        /// Reserviert neue Zahlen für Charakteristiken, wenn auch abhängige Charakteristiken gegeben sind, so wird für diese auch eine Zahl reserviert.
        /// </summary>
        /// <param name="startNumber"></param>
        /// <param name="increment"></param>
        /// <param name="docVerId"></param>
        /// <param name="planVerId"></param>
        /// <param name="chars"></param>
        /// <param name="dependentChars"></param>
        /// <returns></returns>
        public List<UniqueNumber> UsedNumbersReserveNewEntries(int startNumber, int increment, Guid docVerId, Guid planVerId, List<Characteristic> chars, List<List<Characteristic>> dependentChars = null)
        {
            // Each characteristic and its dependents form one block that gets a single shared
            // number, each keeping its own prefix and postfix. Only the main characteristic's
            // number is returned, one per entry in chars.
            List<UniqueNumber> ret;
            int newNumberToCheck;
            // dependentChars enthält für jede Charakteristik in der Liste chars eine List mit allen interdependenten Charakteristiken
            if (dependentChars == null)
            {
                // Without dependents every characteristic gets an empty group, so each block holds
                // just the main characteristic.
                dependentChars = new List<List<Characteristic>>();

                for (int i = 0; i < chars.Count; ++i)
                {
                    dependentChars.Add(new List<Characteristic>());
                }
            }

            // chars and dependentChars are matched by index, so their counts must agree.
            if (chars.Count != dependentChars.Count)
            {
                throw new ArgumentException("No of dependentCharsLists does not fit to Characteristics");
            }

            ret = new List<UniqueNumber>();
            newNumberToCheck = startNumber;
            lock (_usedNumbersLock)
            {
                for (int currCharIdx = 0; currCharIdx < chars.Count; ++currCharIdx)
                {
                    Characteristic currChar = chars[currCharIdx];
                    List<Characteristic> currDependentChars = dependentChars[currCharIdx];

                    List<UsedNumberEntry> numbersToAdd = new List<UsedNumberEntry>();
                    numbersToAdd.Add(new UsedNumberEntry(currChar.Prefix, newNumberToCheck, currChar.Postfix, currChar.Id, docVerId, planVerId));


                    foreach (Characteristic currDepChar in currDependentChars)
                    {
                        numbersToAdd.Add(new UsedNumberEntry(currDepChar.Prefix, newNumberToCheck, currDepChar.Postfix, currDepChar.Id, docVerId, planVerId));
                    }

                    // The whole block moves together until none of its members clashes in any
                    // inspection plan. For example, with start 1 and increment 1, if the main
                    // number 1 is free but a dependent's 1 is taken, all members move to 2.
                    while (UsedNumberAnyExists(numbersToAdd))
                    {
                        newNumberToCheck = newNumberToCheck + increment;
                        foreach (UsedNumberEntry curr in numbersToAdd)
                        {
                            curr.uniqueNumber.Number = newNumberToCheck;
                        }
                    }
                    ret.Add(numbersToAdd[0].uniqueNumber);
                    foreach (UsedNumberEntry curr2add in numbersToAdd)
                    {
                        _usedNumbers.Add(curr2add);
                    }
                    // The next block starts one increment past this block's number, so blocks come
                    // out in rising order even when no clash occurs.
                    newNumberToCheck = newNumberToCheck + increment;
                }
            }

            UsedNumbersDebugValidityCheck();
            return ret;
        }

        /// <summary>
        /// Reserves new numbers for a given set of characteristics and their dependent child ren chars
        /// from the global startNumber two flags can overrule this behaviour :
        /// startWithCharNum = true; allowedge the charNumber of the charackter to be considered as the starting number from which different lines
        /// are aligned to each other.
        /// dontReserveJustPeek = true :: no block is executed on the _usedNumbers list. This means all checks ar done but the output of the returned list is virtual.
        /// </summary>
        /// <param name="docVerId"></param>
        /// <param name="planVerId"></param>
        /// <param name="chars"></param>
        /// <param name="dependentChars"></param>
        /// <param name="inDepAlreadyAdded"></param>
        /// <param name="startWithCharNum"></param>
        /// <param name="dontReserveJustPeek"></param>
        /// <returns>
        /// returns the list of found and generated Usednumbers for the found root characteristics
        /// </returns>
        public Tuple<List<UsedNumberEntry>, List<List<UsedNumberEntry>>> UsedNumbersReserveNextFreeNumber(Guid docVerId, Guid planVerId, List<Characteristic> chars, List<List<Characteristic>> dependentChars, List<bool> inDepAlreadyAdded = null, bool startWithCharNum = true, bool dontReserveJustPeek = false)
        {
            List<UsedNumberEntry> ret;
            List<List<UsedNumberEntry>> depRet;
            int firstNumberToUse, increment;

            // dependentChars enthält für jede Charakteristik in der Liste chars eine List mit allen interdependenten Charakteristiken
            if (dependentChars == null)
            {
                dependentChars = new List<List<Characteristic>>();

                foreach (Characteristic _ in chars)
                {
                    dependentChars.Add(new List<Characteristic>());
                }
            }

            if (inDepAlreadyAdded == null)
            {
                inDepAlreadyAdded = new List<bool>();

                foreach (Characteristic _ in chars)
                {
                    inDepAlreadyAdded.Add(false);
                }
            }

            if (chars.Count != dependentChars.Count)
            {
                throw new ArgumentException("No of dependentCharsLists does not fit to Characteristics");
            }

            ret = new List<UsedNumberEntry>();
            depRet = new List<List<UsedNumberEntry>>();
            // The shared start number is only read here and is never advanced by this method.
            firstNumberToUse = _characteristicNumberService.StartNumber;
            increment = _settingsManager.Settings.DefaultStampIncrementSetting.Value;
            lock (_usedNumbersLock)
            {
                for (int currCharIdx = 0; currCharIdx < chars.Count; ++currCharIdx)
                {
                    Characteristic currChar = chars[currCharIdx];
                    bool alreadyAdded = inDepAlreadyAdded[currCharIdx];
                    List<Characteristic> currDependentChars = dependentChars[currCharIdx];
                    int _actAlignedCharNum = firstNumberToUse;
                    List<UsedNumberEntry> numbersToAdd;

                    if (startWithCharNum)
                    {
                        // With startWithCharNum set, the characteristic's own number is the
                        // target, so the adjustment below is 0 and the group starts from its
                        // existing numbers. A characteristic without a number counts as 1.
                        _actAlignedCharNum = currChar.CharacteristicNumber.GetValueOrDefault(1);
                    }

                    numbersToAdd = new List<UsedNumberEntry>();
                    if (!alreadyAdded)
                    {
                        // for this characteristic and its childs existing numbers are used, check them
                        int numberSequenceAdjustment = 0;
                        // The adjustment shifts the whole group so the main characteristic lands
                        // on the target while dependents keep their distance from it. For example,
                        // with start number 20 and a main characteristic numbered 5, the
                        // adjustment is 15, and a dependent numbered 7 becomes 22.
                        numberSequenceAdjustment = _actAlignedCharNum - currChar.CharacteristicNumber.GetValueOrDefault(1);

                        // I think the following check is not needed, because the merge of a group of characteristics exists.
                        // Such a group may not contain numbers that are smaller than 1.
                        foreach (Characteristic currDepChar in currDependentChars)
                        {
                            // If the shift would push a dependent below 1, the adjustment is
                            // recomputed so that dependent lands on the target instead. For
                            // example, with target 1, main 5 and dependent 3, the adjustment -4
                            // would give the dependent -1, so it becomes -2 and the result is main
                            // 3, dependent 1.
                            if (currDepChar.CharacteristicNumber.GetValueOrDefault(1) + numberSequenceAdjustment < 1)
                            {
                                numberSequenceAdjustment = _actAlignedCharNum - currDepChar.CharacteristicNumber.GetValueOrDefault(1);
                            }
                        }

                        numbersToAdd.Add(new UsedNumberEntry(currChar.Prefix, currChar.CharacteristicNumber.GetValueOrDefault(1) + numberSequenceAdjustment, currChar.Postfix, currChar.Id, docVerId, planVerId));

                        foreach (Characteristic currDepChar in currDependentChars)
                        {
                            numbersToAdd.Add(new UsedNumberEntry(currDepChar.Prefix, currDepChar.CharacteristicNumber.GetValueOrDefault(1) + numberSequenceAdjustment, currDepChar.Postfix, currDepChar.Id, docVerId, planVerId));
                        }


                        // The group is raised by the increment setting, all members together,
                        // until none of them clashes in any inspection plan; this keeps the
                        // spacing inside the group.
                        while (UsedNumberAnyExists(numbersToAdd))
                        {
                            //  "lifting" the whole block.
                            foreach (UsedNumberEntry curr in numbersToAdd)
                            {
                                curr.uniqueNumber.IncreaseNumber(increment);
                            }
                        }
                        // The main characteristic's entry goes to the first list and its
                        // dependents to the second, at the same index. An empty dependent list is
                        // still added so the two lists stay aligned with chars.
                        ret.Add(numbersToAdd[0]);
                        // since newly in the group added content is to be reported, all sub characteristics after the first one are added
                        if (numbersToAdd.Count > 1)
                        {
                            depRet.Add(numbersToAdd.GetRange(1, numbersToAdd.Count - 1));
                        }
                        else
                        {
                            depRet.Add(new List<UsedNumberEntry>());
                        }
                    }
                    else
                    {
                        // for this characteristic and its childs new numbers are searched
                        foreach (Characteristic currDepChar in currDependentChars)
                        {
                            // The main characteristic is already in place, so only its dependents
                            // are numbered here. They take its number and start with their own
                            // postfixes.
                            numbersToAdd.Add(new UsedNumberEntry(currDepChar.Prefix, currChar.CharacteristicNumber.GetValueOrDefault(1), currDepChar.Postfix, currDepChar.Id, docVerId, planVerId));
                        }

                        {
                            int numberSequenceAdjustment = 1;

                            // While any dependent clashes, every dependent's postfix is rewritten
                            // as consecutive ".n" values, and the first n grows by one each round.
                            // With two dependents the first round gives .1 and .2, and the next
                            // gives .2 and .3.
                            while (UsedNumberAnyExists(numbersToAdd))
                            {

                                // lift all Postfixes by 1
                                int numberOfIncreasementsDone = numberSequenceAdjustment;
                                foreach (UsedNumberEntry curr in numbersToAdd)
                                {
                                    curr.uniqueNumber.Postfix = String.Format(".{0}", (numberOfIncreasementsDone)++);
                                }
                                numberSequenceAdjustment++;
                            }
                            // The main characteristic's entry is built only for the result and is
                            // not part of numbersToAdd, so it is not added to the registry in this
                            // branch.
                            ret.Add(new UsedNumberEntry(currChar.Prefix, currChar.CharacteristicNumber.GetValueOrDefault(1), currChar.Postfix, currChar.Id, docVerId, planVerId));
                            depRet.Add(numbersToAdd);
                        }
                    }

                    // In peek mode the entries are computed and returned but not added, so a later
                    // call can hand out the same numbers. This method does not run the validity
                    // check.
                    if (!dontReserveJustPeek)
                    {
                        foreach (UsedNumberEntry toAdd in numbersToAdd)
                        {
                            this._usedNumbers.Add(toAdd);
                        }
                    }
                }
            }
            return Tuple.Create(ret, depRet);
        }

        /// <summary>
        /// Reserves new numbers for characteristics
        /// Will use the saved start number from settings
        /// </summary>
        /// <param name="docVerId"></param>
        /// <param name="planVerId"></param>
        /// <param name="chars"></param>
        /// <param name="dependentChars"></param>
        /// <returns></returns>
        public List<UniqueNumber> UsedNumbersReserveNewEntries(Guid docVerId, Guid planVerId,
            List<Characteristic> chars, List<List<Characteristic>> dependentChars = null)
        {
            // Reads the start number and increment from the shared state, so several calls in a
            // row continue one after another.
            int startNumber = _characteristicNumberService.StartNumber;
            int increment = _settingsManager.Settings.DefaultStampIncrementSetting.Value;

            List<UniqueNumber> usedNumberList = UsedNumbersReserveNewEntries(startNumber, increment, docVerId, planVerId,
                chars, dependentChars);

            // The start number moves one increment past the last returned block. For example,
            // blocks at 10, 15 and 20 with increment 5 set it to 25. An empty chars list leaves it
            // unchanged.
            if (usedNumberList.Count != 0)
            {
                UniqueNumber lastNumberBlock = usedNumberList[usedNumberList.Count - 1];
                _characteristicNumberService.StartNumber = lastNumberBlock.Number + increment;
            }

            return usedNumberList;
        }

        /// <summary>
        /// Sucht die nächste freie Charnum/Postfix Kombination ausgehend von einer Charakteristik ohne Postfix
        /// </summary>
        /// <param name="docVerId"></param>
        /// <param name="planVerId"></param>
        /// <param name="chars"></param>
        /// <returns></returns>
        public List<UsedNumberEntry> UsedNumbersReserveNextFreePostFix(Guid docVerId, Guid planVerId, List<Characteristic> chars)
        {
            List<UsedNumberEntry> ret = new List<UsedNumberEntry>();

            lock (_usedNumbersLock)
            {
                foreach (Characteristic characteristic in chars)
                {
                    // With no ".n" postfix the search starts at .1. If the text after the dot does
                    // not parse, TryParse leaves currPre at 0, so the search starts at .0. A null
                    // postfix counts as no postfix.
                    int currPre = 1;
                    if (characteristic.Postfix?.StartsWith(".") == true)
                    {
                        int.TryParse(characteristic.Postfix.Substring(1), out currPre);
                    }

                    UsedNumberEntry currChar = new UsedNumberEntry(characteristic.Prefix,
                        characteristic.CharacteristicNumber.GetValueOrDefault(1),
                        String.Format(".{0}", currPre), characteristic.Id, docVerId, planVerId);
                    // Raises the postfix number one step at a time until the combination is free
                    // in every inspection plan. For example, with no postfix and .1 already taken,
                    // the characteristic gets .2.
                    while (UsedNumberExists(currChar))
                    {
                        currPre = currPre + 1;
                        currChar.uniqueNumber.Postfix = String.Format(".{0}", currPre);
                    }
                    // The found entry is returned and also added to the registry, so the next
                    // characteristic in the loop cannot get the same postfix.
                    ret.Add(currChar);
                    _usedNumbers.Add(currChar);
                }
            }
            return ret;
        }

        private void UsedNumberRemoveDocVersion(Guid docVersionId)
        {
            lock (_usedNumbersLock)
            {
                // Every entry of the document version is removed, whichever characteristic or
                // inspection plan it belongs to.
                _usedNumbers.RemoveAll((curr) => curr.docVerId == docVersionId);
            }
            UsedNumbersDebugValidityCheck();
        }
        public void UsedNumbersRemoveCharEntry(Guid charId)
        {
            lock (_usedNumbersLock)
            {
                // Only the first entry for the characteristic is removed. Any further entries for
                // the same id stay in the registry, and an unknown id changes nothing.
                var inx = _usedNumbers.FindIndex(x => x.charId == charId);

                if (inx >= 0)
                    _usedNumbers.RemoveAt(inx);
            }
            UsedNumbersDebugValidityCheck();
        }
    }
}
