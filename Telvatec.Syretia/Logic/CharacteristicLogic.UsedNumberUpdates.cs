/*
 * Maintains the in-memory registry _usedNumbers, which holds a prefix, number and postfix for each
 * characteristic id within a document and plan version, and writes chosen numbers back onto
 * characteristics. InitUsedNumberDocVersion drives the main path. It clears a document version's
 * entries and splits the characteristics into independent ones and their dependents.
 * UsedNumbersAddUnchangedIfPossible then tries to keep their current numbers through
 * UsedNumbersModifyOrAdd and hands the rest to UsedNumbersReserveNextFreeNumber.
 * CharacteristicNumberSetterHelper copies the resulting numbers onto the objects, and
 * characteristics that changed or whose stamp text is stale are saved and synced to CAD. Registry
 * reads and writes here happen under _usedNumbersLock, and each public method that changes the
 * registry calls UsedNumbersDebugValidityCheck afterwards.
 */
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataClasses;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.CrossCutting.Settings;
using Telvatec.Syretia.Logic.CadCommands.Contract;
using Telvatec.Syretia.Logic.DataClasses;
using Telvatec.Syretia.Logic.Events;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telvatec.Syretia.Logic;

public partial class CharacteristicLogic : ICharacteristicLogic, ISubscriber<DocumentVersionDeletedEvent>, ISubscriber,
    ISubscriber<CharacteristicsAddedEvent>
{
    /// <summary>
    /// Removes at most one registry entry per id, the first whose charId matches, and silently
    /// skips ids that have no entry. The validity check runs only after the lock is released.
    /// </summary>
    public void UsedNumbersRemoveCharEntries(ICollection<Guid> charIds)
    {
        lock (_usedNumbersLock)
        {
            foreach (var currCharGuid in charIds)
            {
                var index = _usedNumbers.FindIndex((UsedNumberEntry x) => x.charId == currCharGuid);
                if (index >= 0)
                {
                    _usedNumbers.RemoveAt(index);
                }
            }
        }
        UsedNumbersDebugValidityCheck(true);
    }

    /// <summary>
    /// Same removal as the id overload, keyed by each characteristic's Id, for callers holding
    /// Characteristic objects.
    /// </summary>
    public void UsedNumbersRemoveCharEntries(ICollection<Characteristic> chars)
    {
        lock (_usedNumbersLock)
        {
            foreach (var currChar in chars)
            {
                var index = _usedNumbers.FindIndex((UsedNumberEntry x) => x.charId == currChar.Id);
                if (index >= 0)
                {
                    _usedNumbers.RemoveAt(index);
                }
            }
        }
        UsedNumbersDebugValidityCheck(true);
    }

    /// <summary>
    /// Copies new numbers onto characteristics and returns only those whose number actually
    /// changed, so callers persist just those. The four lists must be index-aligned, as
    /// UsedNumbersAddUnchangedIfPossible returns them, and indepChars and depChars need at least
    /// newNumbers.Count items. The ref lists are never replaced; only their elements are modified.
    /// </summary>
    public List<Characteristic> CharacteristicNumberSetterHelper(List<UsedNumberEntry> newNumbers,
        List<List<UsedNumberEntry>> newDepNumbers, ref List<Characteristic> indepChars,
        ref List<List<Characteristic>> depChars)
    {
        List<Characteristic> toUpdateDbChars = new();

        for (var i = 0; i < newNumbers.Count; i++)
        {
            var indepUN = newNumbers[i].uniqueNumber;
            var indepChar = indepChars[i];
            var deps = depChars[i];

            //Set indep Number
            if (indepChar.GetUniqueNumber() != indepUN)
            {
                indepChar.CharacteristicNumber = indepUN.Number;
                indepChar.Prefix = indepUN.Prefix;
                indepChar.Postfix = indepUN.Postfix;
                toUpdateDbChars.Add(indepChar);
            }

            //Set dep numbers
            foreach (var (depChar, depCharNumber) in deps.Zip(newDepNumbers[i], Tuple.Create))
            {
                // Zip stops at the shorter list, so a dependent with no matching new entry keeps
                // its current values.
                if (depChar.GetUniqueNumber() != depCharNumber.uniqueNumber)
                {
                    depChar.CharacteristicNumber = depCharNumber.uniqueNumber.Number;
                    depChar.Prefix = depCharNumber.uniqueNumber.Prefix;
                    depChar.Postfix = depCharNumber.uniqueNumber.Postfix;
                    toUpdateDbChars.Add(depChar);
                }
            }
        }
        return toUpdateDbChars;
    }            

    /// <summary>
    /// This methods tries to give as much characteristics their previously assigned numbers.
    /// </summary>
    public Tuple<List<UsedNumberEntry>, List<List<UsedNumberEntry>>> UsedNumbersAddUnchangedIfPossible(
        Guid docVerId, Guid planverId,
        bool dontUseStartNumberForChangedEntries, List<Characteristic> chars,
        List<List<Characteristic>> depChars = null, List<bool> indepCharAlreadyAdded = null)
    {
        // The defaults give every characteristic an empty dependent list and a false already-added
        // flag, keeping all three lists index-aligned with chars.
        if (depChars == null)
        {
            depChars = new List<List<Characteristic>>();
            foreach (var _ in chars)
            {
                depChars.Add(new List<Characteristic>());
            }
        }

        if (indepCharAlreadyAdded == null)
        {
            indepCharAlreadyAdded = new List<bool>();
            foreach (var _ in chars)
            {
                indepCharAlreadyAdded.Add(false);
            }
        }

        List<UsedNumberEntry> failedEntries = new();
        List<List<UsedNumberEntry>> failedEntriesDeps = new();

        lock (_usedNumbersLock)
        {
            // Each characteristic's current values become a candidate entry. A null prefix or
            // postfix becomes an empty string, and a null number becomes 999.
            var toModifyOrAddEntries = chars.Select(x =>
                new UsedNumberEntry(x.Prefix ?? "", x.CharacteristicNumber ?? 999,
                    x.Postfix ?? "", x.Id, docVerId, planverId)).ToList();

            List<List<UsedNumberEntry>> dependentEntries = new();
            for (var i = 0; i < toModifyOrAddEntries.Count; i++)
            {
                var depEntries = depChars[i].Select(x =>
                    new UsedNumberEntry(x.Prefix ?? "", x.CharacteristicNumber ?? 999,
                        x.Postfix ?? "", x.Id, docVerId, planverId)).ToList();

                dependentEntries.Add(depEntries);
            }

            // Unchanged entries are dropped and entries that still fit are written. The returned
            // list holds the independent entries that could not keep their number; their
            // dependents were not written either.
            var failedEntriesModifyOrAdd = UsedNumbersModifyOrAdd(toModifyOrAddEntries, dependentEntries);

            List<Characteristic> failedChars = new();
            List<List<Characteristic>> failedCharsDeps = new();
            List<bool> indepAdded = new();
            foreach (var failedEntry in failedEntriesModifyOrAdd)
            {
                // Maps each failed entry back to its characteristic so that the lists passed on
                // keep the characteristic, its dependents and its already-added flag together. An
                // entry whose charId is not in chars throws.
                var foundIndex = chars.FindIndex((x) => x.Id == failedEntry.charId);
                if (foundIndex != -1)
                {
                    var foundChar = chars[foundIndex];

                    failedChars.Add(foundChar);
                    failedCharsDeps.Add(depChars[foundIndex]);
                    indepAdded.Add(indepCharAlreadyAdded[foundIndex]);
                }
                else
                {
                    throw new Exception("UsedNumbers is invalid (UsedNumbersAddUnchangedIfPossible)");
                }
            }


            // The failed characteristics and their dependents are handed to
            // UsedNumbersReserveNextFreeNumber with the same document and plan version ids, so
            // they receive new numbers.
            UsedNumbersReserveNextFreeNumber(docVerId, planverId, failedChars, failedCharsDeps, indepAdded,
                dontUseStartNumberForChangedEntries, false);


            // Reads back the stored entry of every characteristic and dependent, not only the
            // failed ones. The returned lists therefore line up with chars and depChars, ready for
            // CharacteristicNumberSetterHelper. A missing entry means the registry lost a
            // characteristic and throws.
            foreach (var (currChar, currFailedCharDeps) in chars.Zip(depChars, Tuple.Create))
            {
                //get the assigned unique numbers
                var currNewUniqueNumber = UsedNumberGetUsedNumberEntry(currChar.Id);

                if (currNewUniqueNumber == null)
                {
                    throw new Exception("UsedNumbers is invalid (UsedNumbersAddUnchangedIfPossible)");
                }

                failedEntries.Add(currNewUniqueNumber);

                var currNewDepUniqueNumbers = new List<UsedNumberEntry>();
                foreach (var depChar in currFailedCharDeps)
                {
                    var currNewDepUniqueNumber = UsedNumberGetUsedNumberEntry(depChar.Id);

                    if (currNewDepUniqueNumber == null)
                    {
                        throw new Exception("UsedNumbers is invalid (UsedNumbersAddUnchangedIfPossible)");
                    }

                    currNewDepUniqueNumbers.Add(currNewDepUniqueNumber);
                }

                failedEntriesDeps.Add(currNewDepUniqueNumbers);
            }
        }
        UsedNumbersDebugValidityCheck(true);
        
        return new(failedEntries, failedEntriesDeps);
    }


    /// <summary>
    /// Upserts by charId: replaces the first entry for that characteristic or appends a new one.
    /// The caller must hold _usedNumbersLock, as UsedNumbersModifyOrAdd does.
    /// </summary>
    private void UsedNumberModifyOrAddHelper(UsedNumberEntry toChangeOrAdd)
    {
        var index = _usedNumbers.FindIndex(x => x.charId == toChangeOrAdd.charId);
        if (index != -1)
        {
            _usedNumbers[index] = toChangeOrAdd;
        }
        else
        {
            _usedNumbers.Add(toChangeOrAdd);
        }
    }


    /// <summary>
    /// Stores each entry together with its dependents as one unit and returns the independent
    /// entries that could not be stored. It works in three steps: unchanged units are dropped,
    /// units that clash with an earlier unit in the input fail, and the rest are written in
    /// repeated passes. Items are removed from the caller's toModifyEntries and dependentEntries,
    /// which must be index-aligned.
    /// </summary>
    public List<UsedNumberEntry> UsedNumbersModifyOrAdd(
        List<UsedNumberEntry> toModifyEntries, List<List<UsedNumberEntry>> dependentEntries = null)
    {
        var failedEntries = new List<UsedNumberEntry>();

        if (dependentEntries == null)
        {
            dependentEntries = new List<List<UsedNumberEntry>>();
            foreach (var _ in toModifyEntries)
            {
                dependentEntries.Add(new List<UsedNumberEntry>());
            }
        }

        lock (_usedNumbersLock)
        {
            List<int> removedAsSame = new();

            // A unit counts as unchanged only if the registry already holds the exact prefix,
            // postfix and number for its charId, and likewise for each dependent. Such units are
            // neither rewritten nor reported as failed.
            for (var toModifyIndex = toModifyEntries.Count - 1; toModifyIndex >= 0; toModifyIndex--)
            {
                var currEntry = toModifyEntries[toModifyIndex];
                var currEntryDependent = dependentEntries[toModifyIndex];

                var foundAsSame = true;
                if (_usedNumbers.Exists(
                        y => y.charId == currEntry.charId
                             && y.uniqueNumber.Prefix == currEntry.uniqueNumber.Prefix
                             && y.uniqueNumber.Postfix == currEntry.uniqueNumber.Postfix
                             && y.uniqueNumber.Number == currEntry.uniqueNumber.Number))
                {
                    foreach (var currDep in currEntryDependent)
                    {
                        if (!_usedNumbers.Exists(
                                y => y.charId == currDep.charId
                                     && y.uniqueNumber.Prefix == currDep.uniqueNumber.Prefix
                                     && y.uniqueNumber.Postfix == currDep.uniqueNumber.Postfix
                                     && y.uniqueNumber.Number == currDep.uniqueNumber.Number))
                        {
                            foundAsSame = false;
                            break;
                        }
                    }
                }
                else
                {
                    foundAsSame = false;
                }

                if (foundAsSame)
                {
                    removedAsSame.Add(toModifyIndex);
                }
            }


            // Indices were collected from the end backwards, so removing them in that order never
            // shifts an index that is still waiting to be removed.
            foreach (var removedIndex in removedAsSame)
            {
                toModifyEntries.RemoveAt(removedIndex);
                dependentEntries.RemoveAt(removedIndex);
            }


            {
                //Mini conflict check, if there are 2 or more chars with the same number, all of them fail
                List<int> toClearIds = new();
                // Entry i is marked if its own dependents contain it. It is also marked if it or
                // one of its dependents equals an earlier entry j or one of j's dependents.
                // Equality is UsedNumberEntry's own.
                for (var i = toModifyEntries.Count - 1; i >= 0; i--)
                {
                    var currEntry = toModifyEntries[i];
                    var currEntryDeps = dependentEntries[i];

                    bool isDual = false;
                    if (currEntryDeps.Contains(currEntry))
                    {
                        toClearIds.Add(i);
                    }
                    else
                    {
                        for (var j = 0; j < i; j++)
                        {
                            var otherEntry = toModifyEntries[j];
                            var otherEntryDeps = dependentEntries[j];

                            if (otherEntry == currEntry || otherEntryDeps.Contains(currEntry) ||
                                currEntryDeps.Contains(otherEntry))
                            {
                                toClearIds.Add(i);
                                break;
                            }

                            foreach (var currDep in currEntryDeps)
                            {
                                if (otherEntryDeps.Contains(currDep))
                                {
                                    toClearIds.Add(i);
                                    isDual = true;
                                    break;
                                }
                            }

                            if (isDual)
                            {
                                break;
                            }
                        }
                    }
                }

                // toClearIds is in descending order, so each RemoveAt leaves the remaining marked
                // indices valid. Marked units go straight to the failed list.
                foreach (var toCLearId in toClearIds)
                {
                    failedEntries.Add(toModifyEntries[toCLearId]);
                    toModifyEntries.RemoveAt(toCLearId);
                    dependentEntries.RemoveAt(toCLearId);
                }
            }


            // Each pass writes every unit whose entry and dependents UsedNumberExists reports
            // free, passing the unit's own charId as fixed. Writing a unit replaces its
            // characteristic's old number, which can free a value another pending unit wants, so
            // passes repeat until one writes nothing. Example: pending [B wants 3, A wants 2] and
            // B holds 2. The backward pass tries A first and it fails on 2, then writes B to 3.
            // The next pass fits A.
            bool addedSomething;
            do
            {
                addedSomething = false;

                for (var toModifyIndex = toModifyEntries.Count - 1; toModifyIndex >= 0; toModifyIndex--)
                {
                    var currEntry = toModifyEntries[toModifyIndex];
                    var currEntryDependent = dependentEntries[toModifyIndex];

                    var currEntryFixedCharIds = new List<Guid>() { currEntry.charId };
                    var currEntryCanFit = !UsedNumberExists(currEntry, true, currEntryFixedCharIds);

                    if (currEntryCanFit)
                    {
                        bool depCanFit = true;
                        foreach (var currDep in currEntryDependent)
                        {
                            var fixedCharIds = new List<Guid>() { currDep.charId };
                            var currDepCanFit = !UsedNumberExists(currDep, true, fixedCharIds);
                            if (!currDepCanFit)
                            {
                                depCanFit = false;
                                break;
                            }
                        }

                        if (depCanFit)
                        {
                            UsedNumberModifyOrAddHelper(currEntry);
                            foreach (var currDep in currEntryDependent)
                            {
                                UsedNumberModifyOrAddHelper(currDep);
                            }

                            addedSomething = true;

                            // Removing the written unit at the current index is safe because the
                            // loop runs backwards.
                            toModifyEntries.RemoveAt(toModifyIndex);
                            dependentEntries.RemoveAt(toModifyIndex);
                        }
                    }
                }
            } while (addedSomething);

            // Units still pending after the last pass could not be placed and join the clash
            // failures in the result.
            failedEntries.AddRange(toModifyEntries);
        }
        UsedNumbersDebugValidityCheck(true);
        return failedEntries;
    }

    /// <summary>
    /// Rebuilds the registry for one document version from charList. Characteristics with stale
    /// stamps or changed numbers are gathered in needsStampStyleUpdate, saved, then synced to CAD.
    /// A null docVersion is only logged.
    /// </summary>
    public void InitUsedNumberDocVersion(DocumentVersion docVersion, ICollection<Characteristic> charList)
    {        
        _logger.Trace();

        if (docVersion == null)
        {
            _logger.Error("Cannot get used stamp numbers for empty Document Version");
            return;
        }

        var needsStampStyleUpdate = new HashSet<Characteristic>();

        //Handle stamp reset as well. as this inits all unique numbers again
        foreach (var myChar in charList)
        {
            //Incorrect stamp number, needs update
            if (myChar.Stamps is { Count: 1 } && myChar.Stamps.First().Text !=
                myChar.StampNumberFull((int)_settingsManager.Settings.MinimumStampNumberDigits))
            {
                // Only characteristics with exactly one stamp are checked; the stamp text is
                // compared with the full stamp number built with MinimumStampNumberDigits.
                needsStampStyleUpdate.Add(myChar);
            }
        }


        // The whole rebuild runs under one lock, so no other caller sees the version cleared but
        // not yet refilled.
        lock (_usedNumbersLock)
        {
            //clear docVersion
            UsedNumberRemoveDocVersion(docVersion.Id);

            // With the version's old entries gone, its characteristics no longer meet their own
            // previous entries in the registry. The partition returns independent characteristics
            // and their dependents as index-aligned lists.
            var (indepChars, depChars) = PartitionDepCharacteristicsDeps(charList);

            var (failedChars, failedCharDeps) = UsedNumbersAddUnchangedIfPossible(
                docVersion.Id, docVersion.InspectionPlanVersionId, true, indepChars, depChars);

            // Only characteristics whose final number differs from their object values come back.
            // The HashSet lists each of them once, even if its stamp was also stale.
            var toChangeDbChars = CharacteristicNumberSetterHelper(failedChars, failedCharDeps, ref indepChars, ref depChars);
            foreach (var myChar in toChangeDbChars)
            {
                needsStampStyleUpdate.Add(myChar);
            }

            if (needsStampStyleUpdate.Count != 0)
            {
                // Saving happens inside the lock and before the CAD sync. The error log is written
                // whenever any number or stamp was corrected.
                PutModifiedCharNumToDBChars(needsStampStyleUpdate);
                _logger.Error("InitUsedNumberDocVersion: Fixed one or more Bad Characteristic numbers");
            }
            UsedNumbersDebugValidityCheck(true);
        }

        // The CAD sync runs after the lock is released and only when something was corrected.
        if (needsStampStyleUpdate.Any())
        {
            var cadCommands = _cadCommandsScoper.Get(docVersion);
            cadCommands.SyncStampStyleToMatchDb(needsStampStyleUpdate.ToArray());
        }
    }
}
