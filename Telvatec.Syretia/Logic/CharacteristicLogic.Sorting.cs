/*
 * Reorders characteristics in memory and saves their positions as 1-based sort number strings,
 * then announces which ones changed. SortDown, SortByStampNumber and SortByTitle each build a new
 * order and pass it to UpdateSortNumbersInDatabase. That method writes the numbers through the
 * database context proxy with one save and publishes a CharacteristicSortNumberUpdatedEvent
 * carrying the changed items and a presentation mode. The file also checks whether a stamp number
 * is already used in a document version or project, merges characteristic collections by id, and
 * loads one characteristic with its related data.
 */
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.CrossCutting.Settings;
using Telvatec.Syretia.Data.DatabaseContext.Contract;
using Telvatec.Syretia.Logic.DataAnalyzer;
using Telvatec.Syretia.Logic.Events;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

#pragma warning disable IDE1006 // Naming Styles
namespace Telvatec.Syretia.Logic
{
    public partial class CharacteristicLogic : ICharacteristicLogic, ISubscriber<DocumentVersionDeletedEvent>, ISubscriber<CharacteristicsAddedEvent>
    {
        public void SortDown(List<Characteristic> characteristics, List<Characteristic> selections)
        {
            _logger.Trace(MethodBase.GetCurrentMethod().Name);

            if (characteristics == null)
            {
                return;
            }
            if (selections == null)
            {
                return;
            }

            // Nulls and duplicate ids are dropped so no item moves twice. Selections go from the
            // highest sort number down, so the lower of two adjacent selected items moves first
            // and makes room. For order A,B,C with A and B selected, B swaps with C giving A,C,B,
            // then A swaps with C giving C,A,B.
            foreach (var selection in selections
                         .WhereNotNull()
                         .Distinct(new CharacteristicByIdComparer())
                         .OrderByDescending(x => x.SortNumberAsDecimal)
                         .ToList()
                         .WhereNotNull())
            {
                var index = characteristics.FindIndex(x => x.Id == selection.Id);
                // Skips selections not in the list, the last item, which has no successor to swap
                // with, and an item whose successor is selected and stays.
                if (index < 0 || index >= characteristics.Count - 1 || selections.Any(s => s != null && s.Id == characteristics[index + 1].Id))
                {
                    continue;
                }

                // move
                (characteristics[index], characteristics[index + 1]) = (characteristics[index + 1], characteristics[index]);
            }

            // The whole list is renumbered, not just the swapped pairs; BottomVisible is only
            // forwarded in the published event.
            this.UpdateSortNumbersInDatabase(characteristics, PresentationMode.BottomVisible);
        }

        public void SortByStampNumber(List<Characteristic> characteristics, bool descending)
        {
            _logger.Trace(MethodBase.GetCurrentMethod().Name);

            if (characteristics == null)
            {
                return;
            }

            // Nulls and duplicate ids are removed before ordering, so the positions written count
            // each distinct characteristic once, starting at 1.
            var sortedList = descending
                ? characteristics.WhereNotNull()
                    .Distinct(_characteristicByIdComparer)
                    .OrderByDescending(x => x.StampNumberFullForSorting, NaturalOrderComparer.Instance).ToList()
                : characteristics.WhereNotNull()
                    .Distinct(_characteristicByIdComparer)
                    .OrderBy(x => x.StampNumberFullForSorting, NaturalOrderComparer.Instance).ToList();

            UpdateSortNumbersInDatabase(sortedList);
        }

        public void SortByTitle(List<Characteristic> characteristics, bool descending)
        {
            _logger.Trace(MethodBase.GetCurrentMethod().Name);

            if (characteristics == null)
            {
                return;
            }

            // Titles come from GetLabel for each item and are ordered with the default string
            // comparer.
            var sortedList = descending
                ? characteristics.WhereNotNull()
                    .Distinct(_characteristicByIdComparer)
                    .OrderByDescending(x => _characteristicCreatorFillProperties.GetLabel(x)).ToList()
                : characteristics.WhereNotNull()
                    .Distinct(_characteristicByIdComparer)
                    .OrderBy(x => _characteristicCreatorFillProperties.GetLabel(x)).ToList();

            this.UpdateSortNumbersInDatabase(sortedList);
        }

        /// <summary>
        /// Position i in the list becomes sort number i + 1. Callers that pass no mode get
        /// TopVisible.
        /// </summary>
        public void UpdateSortNumbersInDatabase(List<Characteristic> sorted,
            PresentationMode mode = PresentationMode.TopVisible)
        {
            if (sorted.IsNullOrEmpty()) { return; }

            // All lookups and edits run in one context call, so every new number is stored by the
            // single SaveChanges.
            var changedCharacteristics = this._databaseContextProxy.ExecuteDbFunc(context =>
            {
                var changed = new List<Characteristic>();

                for (var i = 0; i < sorted.Count; i++)
                {
                    var uiCharacteristic = sorted[i];
                    // A characteristic missing from the database is skipped but still uses up its
                    // position. With X missing in the list [X, Y], Y gets "2" and no item gets
                    // "1".
                    var dbCharacteristic = context.Characteristics.FirstOrDefault(x => x.Id.Equals(uiCharacteristic.Id));
                    if (dbCharacteristic == null)
                    {
                        continue;
                    }

                    var newIndex = $"{i + 1}";
                    // Items whose stored number already matches are left out, so the event lists
                    // only real changes.
                    if (dbCharacteristic.SortNumber == newIndex)
                    {
                        continue;
                    }

                    // The tracked entity and the caller's object are set together, so the
                    // in-memory list matches the database without a reload.
                    dbCharacteristic.SortNumber = uiCharacteristic.SortNumber = newIndex;
                    changed.Add(uiCharacteristic);
                }

                context.SaveChanges();
                return changed;
            });

            // The event is published even when nothing changed, with an empty list.
            _eventAggregator.PublishEvent(new CharacteristicSortNumberUpdatedEvent(changedCharacteristics, mode));
        }

        /// <summary>
        /// Only CharacteristicNumber is compared, as text and without prefix or postfix. The match
        /// must be an exact string match. Ids in exceptGuids are ignored, so an item being edited
        /// does not match itself.
        /// </summary>
        public bool StampNumberExists(DocumentVersion documentVersion, string stampNumber, List<Guid> exceptGuids)
        {
            if (documentVersion == null || string.IsNullOrWhiteSpace(stampNumber))
            {
                return false;
            }

            var characteristics = Get(documentVersion);
            if (characteristics == null)
            {
                return false;
            }

            var exists = false;
            foreach (var characteristic in characteristics.WhereNotNull())
            {
                if (exceptGuids.Any(x => characteristic.Id.Equals(x)))
                {
                    continue;
                }

                exists = $"{characteristic.CharacteristicNumber}".Equals(stampNumber);
                if (exists)
                {
                    break;
                }
            }

            return exists;
        }

        /// <summary>
        /// The full number is built as Prefix, CharacteristicNumber and Postfix joined, with null
        /// parts becoming empty. For example, "A", 12 and "-x" give "A12-x".
        /// </summary>
        public bool StampNumberFullExists(Project project, string stampNumberFull, List<Guid> exceptGuids)
        {
            if (project == null || string.IsNullOrWhiteSpace(stampNumberFull))
            {
                return false;
            }

            var characteristics = Get(project);
            if (characteristics == null)
            {
                return false;
            }

            foreach (var characteristic in characteristics.WhereNotNull())
            {
                if (exceptGuids.Any(x => characteristic.Id.Equals(x)))
                {
                    continue;
                }

                if ($"{characteristic.Prefix}{characteristic.CharacteristicNumber}{characteristic.Postfix}"
                    .Equals(stampNumberFull))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Each item is checked against target after the previous items were added. Duplicates
        /// within source are skipped too, and the first occurrence is kept.
        /// </summary>
        private static void AddCharacteristicsWithoutDuplicates(IReadOnlyCollection<Characteristic> source,
            ICollection<Characteristic> target)
        {
            if (source.IsNullOrEmpty() || target == null)
            {
                return;
            }

            foreach (var characteristic in source.WhereNotNull())
            {
                if (target.FirstOrDefault(x => x.Id.Equals(characteristic.Id)) != null)
                {
                    // already added
                    continue;
                }

                target.Add(characteristic);
            }
        }

        /// <summary>
        /// An empty id returns null without a query. The Deleted and Id filter runs on the loaded
        /// entities after ToList, so a deleted characteristic also yields null.
        /// </summary>
        public Characteristic Get(Guid characteristicId)
        {
            _logger.Trace(MethodBase.GetCurrentMethod().Name);

            if (characteristicId.Equals(Guid.Empty))
            {
                return null;
            }

            return _databaseContextProxy.ExecuteDbFunc(context => context.Characteristics
                .Include(x => x.ReferencedCadCharacteristics)
                .Include(x => x.LocalizedProperties)
                .Include(x => x.TaggedCharacteristics).ThenInclude(t => t.CharacteristicTag)
                .Include(x => x.SpecialCategory).ThenInclude(x => x.LocalizedProperties)
                .Include(x => x.Stamps).ThenInclude(x => x.ReferencedCadStamps)
                .Include(x => x.Class).ThenInclude(x => x.LocalizedProperties).ToList()
                .FirstOrDefault(x => !x.Deleted && x.Id == characteristicId));
        }
    }
}
