/*
 * Assigns new characteristic numbers to characteristics and rewrites their sort order, keeping
 * inspection-dimension characteristics numbered the same as their source. The position, clockwise
 * and click-order entry points each build an ordered list of characteristics from CAD stamp
 * handles and pass it to the public Renumber. Renumber drops inspection-dimension items and finds
 * the dependents of each remaining one. Under _usedNumbersLock it frees and re-reserves numbers,
 * then saves them to the database and can publish a number-updated event. Dependent lists stay
 * index-aligned with their sources throughout, and Move and SortUp change only sort numbers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataClasses;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.CrossCutting.Settings;
using Telvatec.Syretia.Data.DatabaseContext;
using Telvatec.Syretia.Logic.CadCommands.Contract;
using Telvatec.Syretia.Logic.Events;
using Microsoft.EntityFrameworkCore;

namespace Telvatec.Syretia.Logic
{
    public partial class CharacteristicLogic : ICharacteristicLogic, ISubscriber<DocumentVersionDeletedEvent>, ISubscriber<CharacteristicsAddedEvent>
    {
        /// <summary>
        /// Public entry point; the order of the passed collection decides which characteristic
        /// receives which reserved number. Items carrying the InspectionDimension flag are excluded
        /// here, because the private overload renumbers them itself as dependents of their source.
        /// The event lists the sources and their dependents together.
        /// </summary>
        public void Renumber(ICollection<Characteristic> characteristics, DocumentVersion docver,bool publishEvents)
        {
            _logger.Trace("Renumber");
            if (characteristics.IsNullOrEmpty())
            {
                return;
            }

            // The bitwise test excludes an item only when every bit of InspectionDimension is set
            // in its SourceType; all other flag combinations are renumbered.
            List<Characteristic> nonCisChars = characteristics.Where(currChar => (currChar.SourceType & CharacteristicSourceTypeFlag.InspectionDimension) != CharacteristicSourceTypeFlag.InspectionDimension).ToList();;

            List<Characteristic> realNonCisChars = Renumber(nonCisChars, docver);

            UsedNumbersDebugValidityCheck(true);
            if (publishEvents && realNonCisChars.NotNullAny())
            {
                CharacteristicNumberUpdatedEvent newEvent = new CharacteristicNumberUpdatedEvent(realNonCisChars);
                _eventAggregator.PublishEvent(newEvent);
            }
        }

        /// <summary>
        /// Copies prefix, postfix and number from the passed objects onto the tracked database rows
        /// and refreshes each row's stamp text, then saves once. Every passed characteristic must
        /// already exist in the table, because the lookup result is used without a null check.
        /// Failures are logged as fatal and rethrown to the caller.
        /// </summary>
        public void PutModifiedCharNumToDBChars(ICollection<Characteristic> characteristics)
        {
            try
            {
                _databaseContextProxy.ExecuteDbOperation(context =>
                    {
                        // Loads the whole characteristics table once and matches in memory, rather
                        // than running one query per passed item.
                        List<Characteristic> currentChars = context.Characteristics.ToList();
                        foreach (Characteristic iteratedChar in characteristics)
                        {
                            Characteristic matchingChar =
                                currentChars.FirstOrDefault(x =>
                                    x.Id == iteratedChar.Id);
                            matchingChar.Prefix = iteratedChar.Prefix;
                            matchingChar.Postfix = iteratedChar.Postfix;
                            matchingChar.CharacteristicNumber = iteratedChar.CharacteristicNumber;
                            // Called after the number fields are set, so the stamp text is rebuilt
                            // from the new prefix, number and postfix.
                            ReplaceStampText(matchingChar);
                        }
                        context.SaveChanges();
                    });
            }
            catch (Exception e)
            {
                _logger.Fatal(e);
                throw;
            }
        }

        /// <summary>
        /// Copies the source-link fields (source, source type and both compare ids) onto the stored
        /// rows and saves once; like the number update, it requires each id to exist and rethrows
        /// after logging.
        /// </summary>
        public void PutModifiedIdsToDB(ICollection<Characteristic> characteristics)
        {
            try
            {
                _databaseContextProxy.ExecuteDbOperation(context =>
                {
                    List<Characteristic> currentChars = context.Characteristics.ToList();
                    foreach (Characteristic iteratedChar in characteristics)
                    {
                        Characteristic matchingChar =
                            currentChars.FirstOrDefault(x =>
                                x.Id == iteratedChar.Id);
                        matchingChar.SourceId = iteratedChar.SourceId;
                        matchingChar.Source = iteratedChar.Source;
                        matchingChar.SourceType = iteratedChar.SourceType;
                        matchingChar.DirectCompareSourceId = iteratedChar.DirectCompareSourceId;
                        matchingChar.CompareSourceId = iteratedChar.CompareSourceId;

                        // Stamp text is carried over only when the stored row and the passed
                        // object each have exactly one stamp. With none or several, the stamps are
                        // left unchanged because no pairing can be inferred.
                        if (matchingChar.Stamps != null && matchingChar.Stamps.Count == 1 &&
                            iteratedChar.Stamps != null && iteratedChar.Stamps.Count == 1)
                        {
                            Stamp matchingStamp = matchingChar.Stamps.First();
                            Stamp iteratedStamp = iteratedChar.Stamps.First();
                            matchingStamp.Text = iteratedStamp.Text;
                        }                   
                    }

                    context.SaveChanges();
                });
            }
            catch (Exception e)
            {
                _logger.Fatal(e);
                throw;
            }
        }

        /// <summary>
        /// Mutates and returns the passed list. It returns null for an empty list and throws when
        /// the document version or its inspection plan version is missing. Example: sources [A, B]
        /// where A has dependents A1 and A2, and the reserved numbers are [5, 6]: A, A1 and A2 get
        /// 5, B gets 6, and the returned list is [A, B, A1, A2].
        /// </summary>
        private List<Characteristic> Renumber(List<Characteristic> characteristics, DocumentVersion docver)
        {
            _logger.Trace("Renumber");
            if (characteristics.IsNullOrEmpty())
            {
                return null;
            }

            InspectionPlanVersion inspectionPlanVersion = docver?.InspectionPlanVersion;
            if (inspectionPlanVersion is null || docver is null)
            {
                throw new Exception("Debug: couldnt get document version or inspectionplan version");
            }

            // The old numbers of the sources and of all their dependents are released together, so
            // the reservation that follows can reuse them.
            List<Guid> characteristicIdsToFree = characteristics.Select(currChar => currChar.Id).ToList();
            // Must run before any new number is saved, since the query matches dependents by
            // comparing their number with the source's stored number.
            List<List<Characteristic>> dependentCharacteristics = GetDependentCharacteristics(characteristics);

            foreach (List<Characteristic> charList in dependentCharacteristics)
            {
                foreach (Characteristic currChar in charList)
                {
                    characteristicIdsToFree.Add(currChar.Id);
                }
            }

            {
                List<Characteristic> partialChars = new List<Characteristic>();
                try
                {
                    // Releasing, reserving and saving all happen under one lock, so no other
                    // renumbering can take the freed numbers between these steps.
                    lock (_usedNumbersLock)
                    {
                        UsedNumbersRemoveCharEntries(characteristicIdsToFree);

                        List<UniqueNumber> newNumbers =
                            UsedNumbersReserveNewEntries(docver.Id, inspectionPlanVersion.Id, characteristics, dependentCharacteristics);

                        // The loop is bounded by the count of reserved numbers and pairs
                        // newNumbers[i] with characteristics[i] and dependentCharacteristics[i].
                        // This relies on the reservation returning numbers in the same order as
                        // the sources.
                        for (int i = 0; i < newNumbers.Count; i++)
                        {
                            characteristics[i].CharacteristicNumber = newNumbers[i].Number;

                            List<Characteristic> depChars = dependentCharacteristics[i];
                            for (int j = 0; j < depChars.Count; j++)
                            {
                                depChars[j].CharacteristicNumber = newNumbers[i].Number;
                                partialChars.Add(depChars[j]);
                            }
                        }


                        List<Characteristic> satisfyingPartialList = new List<Characteristic>();

                        for (int i = 0; i < partialChars.Count; i++)
                        {
                            satisfyingPartialList.Add(partialChars[i]);
                        }
                        
                        // Dependents are appended after the sources so the database write below
                        // and the returned list both include them.
                        characteristics.AddRange(satisfyingPartialList);

                        PutModifiedCharNumToDBChars(characteristics);
                    }

                }
                catch (Exception e)
                {
                    _logger.Fatal(e);
                    throw;
                }

                return characteristics;
            }
        }

        /// <summary>
        /// Returns one list per input characteristic, in input order, and uses an empty list when
        /// an item has no dependents. A dependent references the item as its source, has the
        /// InspectionDimension flags, and still carries the same number as its source. One whose
        /// number was changed separately no longer counts. Source, stamps and referenced CAD stamps
        /// are loaded with each dependent, and the method runs one query per input item.
        /// </summary>
        public List<List<Characteristic>> GetDependentCharacteristics(ICollection<Characteristic> characteristics)
        {
            List<List<Characteristic>> dependentChars = new List<List<Characteristic>>();

            _databaseContextProxy.ExecuteDbOperation(
                context =>
                {
                    foreach (Characteristic currChar in characteristics)
                    {
                        List<Characteristic> subDependentChars = context.Characteristics
                            .Include(x => x.Source).Include(x => x.Stamps).ThenInclude(x => x.ReferencedCadStamps)
                            .Where(x => x.Source != null &&
                                         x.SourceId == currChar.Id &&
                                         (x.SourceType & CharacteristicSourceTypeFlag.InspectionDimension) == CharacteristicSourceTypeFlag.InspectionDimension &&
                                         x.CharacteristicNumber == x.Source.CharacteristicNumber
                             )
                            .ToList();
                        dependentChars.Add(subDependentChars);
                    }
                }
            );

            return dependentChars;
        }

        /// <summary>
        /// Groups characteristics into roots and their duplicates without touching the database.
        /// Example: [X, D(source X), Y], where only D is a duplicate, gives roots [Y, X] and
        /// dependents [[], [D]].
        /// </summary>
        public Tuple<List<Characteristic>, List<List<Characteristic>>> PartitionDepCharacteristicsDeps(ICollection<Characteristic> characteristics)
        {
            List<Characteristic> notCheckedChars = new List<Characteristic>();

            foreach (Characteristic character in characteristics)
            {
                notCheckedChars.Add(character);
            }

            List<Characteristic> characteristicsSummary = new List<Characteristic>();
            List<List<Characteristic>> dependentCharacteristicsSummary = new List<List<Characteristic>>();

            // Iterating from the end lets RemoveAt run without shifting the items still to be
            // visited. As a result, roots appear in reverse input order.
            for (int i = notCheckedChars.Count - 1; i >= 0; i--)
            {
                Characteristic currChar = notCheckedChars[i];

                if (!currChar.IsDuplicate)
                {
                    characteristicsSummary.Add(currChar);
                    dependentCharacteristicsSummary.Add(new List<Characteristic>());
                    notCheckedChars.RemoveAt(i);
                }
            }

            // A duplicate whose source is not among the roots becomes a root with an empty
            // dependent list. Later duplicates, visited in reverse order, can then attach to it.
            for (int i = notCheckedChars.Count - 1; i >= 0; i--)
            {
                Characteristic currchar = notCheckedChars[i];
                int idx = characteristicsSummary.FindIndex(x => x.Id == currchar.SourceId);

                if (idx != -1)
                {
                    dependentCharacteristicsSummary[idx].Add(currchar);
                    notCheckedChars.RemoveAt(i);
                }
                else
                {
                    characteristicsSummary.Add(currchar);
                    dependentCharacteristicsSummary.Add(new List<Characteristic>());
                    notCheckedChars.RemoveAt(i);
                }
            }

            return Tuple.Create(characteristicsSummary, dependentCharacteristicsSummary);
        }
        
        /// <summary>
        /// Builds the sorted, de-duplicated set of numbers in use. A null input gives an empty list
        /// and null entries are skipped. A missing characteristic number is represented as -1, so
        /// unnumbered items collapse into one entry per prefix and postfix. Sorting uses
        /// UniqueNumber's default ordering.
        /// </summary>
        public List<UniqueNumber> GetNumbersForCharacteristics(IEnumerable<Characteristic> dbCharacteristics)
        {
            _logger.Trace("GetNumbersForCharacteristics");

            if (dbCharacteristics is null)
            {
                return new List<UniqueNumber>();
            }
            
            return dbCharacteristics
                .Where(x => (x != null))
                .Select(x => new UniqueNumber(x.Prefix, x.CharacteristicNumber.GetValueOrDefault(-1), x.Postfix))
                .Distinct(_uniqueNumberEqualityComparer)
                .OrderBy(x => x)
                .ToList();
        }

        /// <summary>
        /// Unions the stored numbers with those held in memory; either side may be null. Equal
        /// numbers from both sides are reduced to one entry by the same comparer, and the result is
        /// sorted.
        /// </summary>
        private List<UniqueNumber> MergeUsedNumbers(IEnumerable<UniqueNumber> persistent, IEnumerable<UniqueNumber> inMemory)
        {
            _logger.Trace("MergeUsedNumbers");

            List<UniqueNumber> resultList = new List<UniqueNumber>();
            if (persistent != null)
            {
                resultList.AddRange(persistent);
            }

            if (inMemory != null)
            {
                resultList.AddRange(inMemory);
            }

            resultList = resultList
                .Where(x => x != null)
                .Distinct(_uniqueNumberEqualityComparer)
                .OrderBy(x => x)
                .ToList();

            return resultList;
        }


        /// <summary>
        /// Collects the CAD handles of every referenced CAD stamp on the given characteristics and
        /// loads them into a named selection set, clearing it first. It asks the CAD side to order
        /// them from top-left to bottom-right and maps the ordered handles back to characteristics.
        /// The result comes from Get, not from the passed collection.
        /// </summary>
        public ICollection<Characteristic> SortByPos(DocumentVersion documentVersion, ICollection<Characteristic> characteristics)
        {
            ICadCommands cadCmd = _cadCommandsScoper.Get(documentVersion);
            List<string> handles = characteristics.SelectMany((Characteristic c) => GetStamps(c, documentVersion))
                .SelectMany(x => x.ReferencedCadStamps)
                .Select(x => x.Handle)
                .ToList();

            cadCmd.CharacteristicStampSelect(SelectFunctionEnum.ALL_HANDLES, 
                SelectOptionFlags.CLEAR_BEFORE_ADD, 
                "SelectionSetForSorting", 
                handles);

            ICollection<string> sortedHandles = cadCmd.CharacteristicStampSortByPosition("SelectionSetForSorting",
                "TopLeftToBottomRight", null);
            List<Characteristic> sortedCharacteristics = Get(documentVersion, sortedHandles);
             // A failed lookup is replaced by an empty list, which the public Renumber treats as
             // nothing to do.
             if (sortedCharacteristics is null)
             {
                 _logger.Error("Sorting of Characteristics failed");
                 sortedCharacteristics = new List<Characteristic>();
             }
             return sortedCharacteristics;
        }

        /// <summary>
        /// Returns silently for a missing or unsaved document version or an empty selection;
        /// otherwise it renumbers in reading order and publishes the update event.
        /// </summary>
        public void RenumberByPosition(DocumentVersion documentVersion, ICollection<Characteristic> characteristics)
        {
            _logger.Info("RenumberByPosition");
            
            if (documentVersion == null || 
                documentVersion.Id == Guid.Empty ||
                characteristics == null ||
                !characteristics.Any()) return;

            ICollection<Characteristic> sortedCharacteristics = SortByPos(documentVersion, characteristics);

            Renumber(sortedCharacteristics, documentVersion, true);
        }

        public void RenumberClockwise(DocumentVersion documentVersion, Point3D point)
        {
            _logger.Info("RenumberClockwise");
            if (documentVersion == null)
            {
                return;
            }

            if (point is null)
            {
                return;
            }

            if (documentVersion.Id == Guid.Empty)
            {
                return;
            }

            // Sorts whatever stamps are currently in the CAD selection set named SelectedStamps,
            // clockwise around the given point. The set must already be filled before this call.
            ICadCommands cadCmd = _cadCommandsScoper.Get(documentVersion);
            ICollection<string> sortedHandles = cadCmd.CharacteristicStampSortByPosition("SelectedStamps",
                "Clockwise", point);
            List<Characteristic> sortedCharacteristics = Get(documentVersion, sortedHandles);

            Renumber(sortedCharacteristics, documentVersion, true);
        }

        public void RenumberClickOrder(DocumentVersion documentVersion, string stampHandle)
        {
            _logger.Trace("RenumberClickOrder");

            if (stampHandle == null)
            {
                return;
            }

            List<Characteristic> sortedCharacteristics = _databaseContextProxy.ExecuteDbFunc(
                context =>
                {
                    // Takes every referenced CAD stamp of this document version whose stamp
                    // belongs to a characteristic, in ascending Id order. The clicked handle is
                    // then moved to the front, so its characteristic receives the first number.
                    // Remove drops only the first matching entry, and Insert prepends the handle
                    // even when it was not in the list.
                    List<string> sortedHandles = context.ReferencedCadStamps.Where(x => x.Stamp.CharacteristicId != null && x.VersionId == documentVersion.Id)
                        .OrderBy(x => x.Id)
                        .Select(x => x.Handle).ToList();
                    sortedHandles.Remove(stampHandle);
                    sortedHandles.Insert(0, stampHandle);
                    return Get(documentVersion, sortedHandles);
                }
            );

            Renumber(sortedCharacteristics, documentVersion,true);
        }

        /// <summary>
        /// Rewrites the sort numbers as 1, 2, 3 and so on across before, selection and after, in
        /// that order. Example: before [A], selection [C] and after [B] give A "1", C "2" and B
        /// "3". An id that is not found in the database does not use up a number. Only rows whose
        /// value actually changed are collected and reported, and the event is published even when
        /// nothing changed.
        /// </summary>
        public void Move(List<Characteristic> before, List<Characteristic> selection, List<Characteristic> after, bool publishEvents)
        {
            _logger.Info("Move");
            
            List<Characteristic> allCharacteristics = before.Concat(selection).Concat(after).ToList();
            List<Characteristic> updates = new List<Characteristic>();

            _databaseContextProxy.ExecuteDbOperation(context =>
            {
                int sortNumber = 1;

                foreach (Characteristic changedChar in allCharacteristics)
                {
                    Characteristic dbChar = context.Characteristics.FirstOrDefault(dbC => dbC.Id == changedChar.Id);
                    if (dbChar != null)
                    {
                        string newValue = (sortNumber++).ToString();

                        if (dbChar.SortNumber != newValue) 
                        {
                            dbChar.SortNumber = newValue;
                            updates.Add(dbChar);
                        }
                    }
                }

                context.SaveChanges();
            });

            _eventAggregator.PublishEvent(new CharacteristicSortNumberUpdatedEvent(updates, PresentationMode.TopVisible));
        }

        /// <summary>
        /// Moves each selected characteristic one place up, in place within the passed list, and
        /// then stores the new order. Example: [A, B, C, D] with C and D selected becomes [A, C, D,
        /// B], so a selected block moves as a unit.
        /// </summary>
        public void SortUp(List<Characteristic> characteristics, List<Characteristic> selections)
        {
            _logger.Trace("SortUp");

            if (characteristics == null ||
                selections == null)
            {
                return;
            }

            // Selections are processed in ascending sort-number order, so an upper selected item
            // moves before the one below it, which can then follow it.
            foreach (Characteristic selection in selections.WhereNotNull().Distinct(_characteristicByIdComparer).ToList().WhereNotNull().OrderBy(x => x.SortNumberAsDecimal))
            {
                int selectionIdx = characteristics.FindIndex(x => x.Id == selection.Id);
                // No swap happens when the item is first, not found (index -1), or directly below
                // another selected item. A block that already reaches the top therefore stays in
                // place.
                if (selectionIdx > 0 && !selections.Any(s => s != null && s.Id == characteristics[selectionIdx - 1].Id))
                {
                    (characteristics[selectionIdx - 1], characteristics[selectionIdx]) = (
                                                            characteristics[selectionIdx]
                                                        ,   characteristics[selectionIdx - 1]);
                }
            }

            this.UpdateSortNumbersInDatabase(characteristics, PresentationMode.TopVisible);
        }
    }
}
