/*
 * Reads and changes characteristics, stamps, tags, classes and special categories through a
 * database context proxy, with each read or write running inside one ExecuteDbFunc,
 * ExecuteDbOperation or TryExecuteDbOperation call. The read methods return null for a null
 * argument instead of throwing. The update methods change the stored entities, save them, and only
 * then publish events through the event aggregator when their publish flag is set. Update also
 * keeps the used-number registry in step under a lock. The tag and special-category updates can
 * carry the same change to characteristics that name the given one as their compare source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.Data.DatabaseContext;
using Telvatec.Syretia.Logic.Events;
using JetBrains.Annotations;
using Microsoft.EntityFrameworkCore;

namespace Telvatec.Syretia.Logic
{
    public partial class CharacteristicLogic : ICharacteristicLogic, ISubscriber<DocumentVersionDeletedEvent>, ISubscriber, ISubscriber<CharacteristicsAddedEvent>
    {
        /// <summary>
        /// Returns the non-deleted characteristics that have at least one non-deleted CAD reference
        /// to the given version, loaded untracked with their references, tags, special category,
        /// localized texts, stamps and class. A null version, or one whose Id is Guid.Empty, gives
        /// null. The first ToList loads every characteristic with its includes, and the Deleted and
        /// version filter then runs in memory on that list.
        /// </summary>
        [CanBeNull]
        public List<Characteristic> GetReadonly([CanBeNull] DocumentVersion documentVersion)
        {
            _logger.Trace();

            if (documentVersion == null || documentVersion.Id == Guid.Empty)
            {
                return null;
            }

            return _databaseContextProxy.ExecuteDbFunc(context => context.Characteristics
                .AsNoTracking()
                .Include(x => x.ReferencedCadCharacteristics).ThenInclude(r => r.Version)
                .Include(x => x.TaggedCharacteristics).ThenInclude(t => t.CharacteristicTag)
                .Include(x => x.SpecialCategory)
                .Include(x => x.LocalizedProperties)
                .Include(x => x.Stamps).ThenInclude(x => x.ReferencedCadStamps)
                .Include(x => x.Class).ThenInclude(x => x.LocalizedProperties)
                .ToList()
                .Where(x => !x.Deleted && x.ReferencedCadCharacteristics.Any(y => y.VersionId == documentVersion.Id && !y.Deleted))
                .ToList());
        }

        /// <summary>
        /// Maps each non-null handle to the first characteristic of the version that owns a stamp
        /// whose CAD reference for this version has exactly that handle, compared ordinally and
        /// case-sensitively. The result follows the order of the handles and drops handles with no
        /// match. For handles "h1", null and "h2" where only "h2" matches, it holds one
        /// characteristic, and two handles on the same characteristic list it twice. Null is
        /// returned when the version has no characteristics or stampHandles is null.
        /// </summary>
        [CanBeNull]
        public List<Characteristic> Get([NotNull] DocumentVersion documentVersion, [CanBeNull] IEnumerable<string> stampHandles)
        {
            _logger.Trace();

            var characteristics = Get(documentVersion);
            if (!characteristics.Any() || stampHandles == null)
                return null;
            return stampHandles.WhereNotNull()
                .Select(handle => characteristics.FirstOrDefault(c => c.Stamps.Any(s => s.ReferencedCadStamps.Any(r => r.VersionId == documentVersion.Id && r.Handle.Equals(handle, StringComparison.Ordinal)))))
                .Where(characteristic => characteristic != null)
                .ToList();
        }

        /// <summary>
        /// Gives null if either argument is null. Each returned stamp carries all of its CAD
        /// references with their versions, not only the reference for the given version.
        /// </summary>
        [CanBeNull]
        public ICollection<Stamp> GetStamps([CanBeNull] Characteristic characteristic, DocumentVersion documentVersion)
        {
            _logger.Trace();

            if (documentVersion == null)
            {
                return null;
            }

            if (characteristic == null)
            {
                return null;
            }

            // Only stamps of this characteristic that have a reference to the version.
            return _databaseContextProxy.ExecuteDbFunc(context => context.Stamps
                .Include(x => x.ReferencedCadStamps).ThenInclude(r => r.Version)
                .Where(x => x.CharacteristicId == characteristic.Id)
                .Where(x => x.ReferencedCadStamps.Any(y => y.VersionId == documentVersion.Id))
                .ToList());
        }

        /// <summary>
        /// The project is only checked for null and does not filter the query, so every non-deleted
        /// characteristic is returned.
        /// </summary>
        [CanBeNull]
        public List<Characteristic> Get([CanBeNull] Project project)
        {
            _logger.Trace();

            if (project == null)
            {
                return null;
            }

            return _databaseContextProxy.ExecuteDbFunc(context => context.Characteristics
                                                                         .Where(c => !c.Deleted).ToList());
        }

        /// <summary>
        /// Does nothing, and raises no error, when either argument is null or when the plan version
        /// is not stored.
        /// </summary>
        public void Add(InspectionPlanVersion inspectionPlan, Characteristic characteristic)
        {
            _logger.Trace();

            if (inspectionPlan == null || characteristic == null)
            {
                return;
            }

            _databaseContextProxy.ExecuteDbOperation(context =>
            {
                // The links are included so that the new link is added to the loaded collection of
                // the tracked plan version.
                var inspectionPlanVersion = context.InspectionPlanVersions
                                                   .Include(x => x.CharacteristicInspectionPlanVersions)
                                                   .FirstOrDefault(x => x.Id.Equals(inspectionPlan.Id));

                if (inspectionPlanVersion != null)
                {
                    // Added explicitly: found through the link alone, a characteristic whose Id is
                    // already set would be taken for a stored one and updated instead.
                    context.Characteristics.Add(characteristic);
                    var characteristicInspectionPlan = new CharacteristicInspectionPlanVersion {Characteristic = characteristic};
                    inspectionPlanVersion.CharacteristicInspectionPlanVersions.Add(characteristicInspectionPlan);
                    // One save stores the new characteristic and its link to the plan version
                    // together.
                    context.SaveChanges();
                }
            });
        }

        /// <summary>
        /// Loads the stored characteristic by Id, copies the given values and localized texts onto
        /// it, then recalculates its tolerances, so the recalculation works on the new values. The
        /// registry and dependent stamps are updated next, and events are published last. When no
        /// stored characteristic has that Id, nothing is changed and null is returned.
        /// </summary>
        [CanBeNull]
        public Characteristic Update([NotNull] Characteristic characteristic, bool publishEvents)
        {
            _logger.Trace();

            // Create a list of updated stamps for event publishing
            var updatedStamps = new List<Stamp>();

            var dbCharacteristic = Get(characteristic.Id);
            if (dbCharacteristic != null)
            {
                CopyCharacteristicProperties(characteristic, dbCharacteristic);
                
                ModifyLocalizedCharacteristic(characteristic, dbCharacteristic);

                RecalculateTolerances(dbCharacteristic);

                // An edited number takes the place of the characteristic's entry in the used-number
                // registry, in the same document and plan version, so no later stamp can take it.
                lock (_usedNumbersLock)
                {
                    var registered = UsedNumberGetUsedNumberEntry(dbCharacteristic.Id);
                    // Only characteristics that already have a registry entry are registered
                    // again, and the new entry keeps the old document version and plan ids. A
                    // missing prefix or postfix becomes "" and a missing number becomes 999, so
                    // prefix "A" with no number and no postfix is registered as ("A", 999, "").
                    if (registered != null)
                    {
                        UsedNumbersModifyOrAdd(new List<DataClasses.UsedNumberEntry>
                        {
                            new DataClasses.UsedNumberEntry(dbCharacteristic.Prefix ?? "", dbCharacteristic.CharacteristicNumber ?? 999, dbCharacteristic.Postfix ?? "",
                                                            dbCharacteristic.Id, registered.docVerId, registered.inspectionPlanId)
                        });
                    }
                }

                // Modify dependent stamps
                _databaseContextProxy.ExecuteDbOperation(context =>
                {
                    // The stamp returned by ModifyDependingStamps is collected for the
                    // StampUpdatedEvent, and the Id check keeps duplicates out of that list. The
                    // save that follows stores the changes made on this context.
                    var dbStamp = ModifyDependingStamps(context, dbCharacteristic);

                    // Add stamp if it doesn't already exists
                    if (dbStamp != null
                        && updatedStamps.FirstOrDefault(x => x.Id.Equals(dbStamp.Id)) is null)
                        updatedStamps.Add(dbStamp);

                    context.SaveChanges();
                });
            }

            // The events are raised after the context operation has saved, and they carry the
            // stored characteristic and the stamps collected above.
            if (publishEvents)
            {
                _eventAggregator.PublishEvent(new CharacteristicsUpdatedEvent(new[] {dbCharacteristic}));
                _eventAggregator.PublishEvent(new StampUpdatedEvent(updatedStamps));
            }

            return dbCharacteristic;
        }

        /// <summary>
        /// Returns without any change for null arguments. Events are published only when the
        /// operation reports success, and the lambda returns false when the characteristic is not
        /// stored. The events carry the caller's characteristic and class objects, not the stored
        /// entity.
        /// </summary>
        public void UpdateClass(Characteristic characteristic, CharacteristicClass characteristicClass, bool publishEvents)
        {
            _logger.Trace();

            if (characteristic == null)
            {
                return;
            }

            if (characteristicClass == null)
            {
                return;
            }

            var success = _databaseContextProxy.TryExecuteDbOperation(context =>
            {
                // Class is included so that its group can be compared below.
                Characteristic updateItem = context.Characteristics
                                            .Include(x => x.Class)
                                            .Include(x => x.SpecialCategory)
                                            .FirstOrDefault(x => x.Id == characteristic.Id);
                if (updateItem == null)
                {
                    // Item can't be updated
                    return false;
                }

                // Update the class
                updateItem.ClassId = characteristicClass.Id;

                // Recalculate the tolerances on ClassGroup change
                if (updateItem.Class.ClassGroup != characteristicClass.ClassGroup)
                {
                    // Tolerances are recalculated only when the group of the loaded class differs
                    // from the group of the new class, so moving to another class in the same
                    // group keeps them.
                    RecalculateTolerances(updateItem);
                }

                // Update characteristic type as well, since it is a copy of class information
                CharacteristicClass dbCharacteristicClass = context.CharacteristicClasses
                                                                   .FirstOrDefault(c => c.Id == characteristicClass.Id);
                // If the class is not found, an error is logged and nothing more: the new ClassId
                // is still saved and the operation still counts as a success.
                if(dbCharacteristicClass != null)
                { 
                    updateItem.CharacteristicType = dbCharacteristicClass.CharacteristicType;
                }
                else
                {
                    _logger.Error("Failed to get new characteristic class");
                }

                // Save changes
                context.SaveChanges();

                return true;
            });

            // Publish events
            if (publishEvents && success)
            {
                _eventAggregator.PublishEvent(new CharacteristicUpdatedClassEvent(characteristic, characteristicClass));
                _eventAggregator.PublishEvent(new CharacteristicsUpdatedEvent(new[] { characteristic }));
            }
        }

        public void UpdateSpecialCategory(Characteristic characteristic, bool publishEvent, bool considerCompareSource)
        {
            _logger.Trace();

            if (characteristic == null)
            {
                return;
            }

            // Collects each characteristic whose special category was set, so that one event per
            // characteristic can be raised after the saves.
            List<Characteristic> specialCatCharList = new List<Characteristic>();

            _databaseContextProxy.ExecuteDbOperation(context =>
            {
                // Matches the given characteristic and, when considerCompareSource is set, each
                // characteristic that names it as compare source or direct compare source. The
                // query is not materialized, so each foreach below runs it again.
                var characteristicsFromContext = context.Characteristics
                                                        .Include(c => c.Stamps).Include(x => x.SpecialCategory)
                                                        .Where(x => x.Id == characteristic.Id || (considerCompareSource && (x.CompareSourceId == characteristic.Id || x.DirectCompareSourceId == characteristic.Id)));

                foreach (Characteristic characteristicFromContext in characteristicsFromContext)
                {
                    // Update the special category
                    characteristicFromContext.SpecialCategoryId = characteristic.SpecialCategoryId;
                }

                // This save must come before the stamp loop. The loop runs the query again, and
                // the included SpecialCategory then belongs to the new id, so the stamps take the
                // template of the new category.
                context.SaveChanges();

                foreach (Characteristic characteristicFromContext in characteristicsFromContext)
                {
                    // update the stamp template regarding to the new special category
                    foreach (Stamp stamp in characteristicFromContext.Stamps)
                    {
                        // A characteristic without a special category leaves its stamps with
                        // Guid.Empty as their template id.
                        stamp.StampTemplateId = characteristicFromContext.SpecialCategory?.StampTemplateId ?? Guid.Empty;
                    }
                    specialCatCharList.Add(characteristicFromContext); // gather all characterisitc with updated Special Category
                }

                context.SaveChanges();
            });

            if (publishEvent)
            {
                // Raises one event per changed characteristic, compare characteristics included,
                // and only after both saves.
                foreach (Characteristic chracteristicWithModSpecialCat in specialCatCharList)
                {
                    CharacteristicUpdatedSpecialCategoryEvent evt = new CharacteristicUpdatedSpecialCategoryEvent(chracteristicWithModSpecialCat);
                    _eventAggregator.PublishEvent(evt);
                }
            }
        }


        /// <summary>
        /// Makes the tag links of the given characteristic, and of its compare characteristics when
        /// considerCompareSource is set, equal to characteristicTags. Links to unlisted tags are
        /// removed and missing ones are added, so current tags {A, B} with given {B, C} end as {B,
        /// C}. An empty list removes every tag, and null arguments return without change.
        /// </summary>
        public void UpdateTags([CanBeNull] Characteristic characteristic, [CanBeNull] ICollection<CharacteristicTag> characteristicTags, bool publishEvents, bool considerCompareSource)
        {
            _logger.Debug();

            if (characteristic == null)
            {
                return;
            }

            if (characteristicTags == null)
            {
                return;
            }

            // Create a list of updated characteristics for event publishing
            List<Characteristic> tagsList = new List<Characteristic>();

            _databaseContextProxy.ExecuteDbOperation(context =>
            {
                var characteristicsFromContext = context.Characteristics.Include(x => x.TaggedCharacteristics)
                    .Where(x => x.Id == characteristic.Id || (considerCompareSource && (x.CompareSourceId == characteristic.Id || x.DirectCompareSourceId == characteristic.Id)));

                foreach (Characteristic characteristicFromContext in characteristicsFromContext)
                {
                    // Remove old objects
                    foreach ( var taggedChar in characteristicFromContext.TaggedCharacteristics.Where(x => characteristicTags.All(ct => ct.Id != x.CharacteristicTagId)).ToArray())
                    {
                        characteristicFromContext.TaggedCharacteristics.Remove(taggedChar);
                    }

                    // Add new objects
                    foreach (var tag in characteristicTags.WhereNotNull())
                    {
                        // The check looks at the collection, which already holds the links added
                        // earlier in this loop, so a tag listed twice is linked only once.
                        if (!characteristicFromContext.TaggedCharacteristics.Any(x => x.CharacteristicTagId == tag.Id))
                        {
                            var newTag = new TaggedCharacteristic
                            {
                                CharacteristicTagId = tag.Id
                            };

                            characteristicFromContext.TaggedCharacteristics.Add(newTag);
                        }
                    }

                    // When setting tags for compare characteristics, set them for the given characteristics as well
                    if (characteristicFromContext.Id == characteristic.Id)
                    {
                        // The caller's object receives the tracked collection of links itself, so
                        // it shows the new tags after this call.
                        characteristic.TaggedCharacteristics = characteristicFromContext.TaggedCharacteristics;
                    }

                    tagsList.Add(characteristicFromContext);                    
                }

                context.SaveChanges();
                
            });
            // Publish events
            if (publishEvents)
            {
                // A single event carries every characteristic whose tags were set, and it is
                // raised after the save.
                var evt = new CharacteristicsUpdatedTagsEvent(tagsList);
                _eventAggregator.PublishEvent(evt);
            }
        }
    }
}
