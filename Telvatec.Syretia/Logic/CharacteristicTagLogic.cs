/*
 * Stores and edits characteristic tags through Entity Framework Core and links them to
 * characteristics through TaggedCharacteristic join rows. Every database access runs inside a
 * DatabaseContextProxy callback, and the Try variants return the callback's bool. That bool,
 * together with a publishEvent flag, decides whether a CharacteristicTagsUpdatedEvent (tag data
 * changed) or a CharacteristicsUpdatedTagsEvent (links changed) is published. The
 * AllowMultipleCharacteristicTags setting decides whether linking a new tag first clears a
 * characteristic's existing links. Null arguments return early without touching the database.
 */
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.CrossCutting.Settings;
using Telvatec.Syretia.Data.DatabaseContext;
using Telvatec.Syretia.Logic.Events;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telvatec.Syretia.Logic
{
    public class CharacteristicTagLogic : ICharacteristicTagLogic
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly DatabaseContextProxy _databaseContextProxy;
        private readonly ILogging _logger;
        private readonly ISettingsManager _settingsManager;

        /// <summary>
        /// Each null dependency throws ArgumentNullException here, so the other methods use the
        /// fields without checking them.
        /// </summary>
        public CharacteristicTagLogic(ILogging logger, ISettingsManager settingsManager, IEventAggregator eventAggregator, DatabaseContextProxy databaseContextProxy)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _eventAggregator = eventAggregator ?? throw new ArgumentNullException(nameof(eventAggregator));
            _databaseContextProxy = databaseContextProxy ?? throw new ArgumentNullException(nameof(databaseContextProxy));
            _settingsManager = settingsManager ?? throw new ArgumentNullException(nameof(settingsManager));
        }

        public CharacteristicTag Get(Guid id)
        {
            _logger.Trace(nameof(Get) + "({0}: {1})", nameof(id), id);

            // An empty Guid returns null without a query; an Id with no stored tag also yields
            // null through FirstOrDefault.
            if (id == Guid.Empty)
            {
                return null;
            }

            // LocalizedProperties is included so the returned tag carries its per-language names
            // and descriptions.
            return _databaseContextProxy.ExecuteDbFunc(context => context.CharacteristicTags.Include(t => t.LocalizedProperties).FirstOrDefault(t => t.Id == id));
        }

        public ICollection<CharacteristicTag> Get(Project project)
        {
            _logger.Trace(nameof(Get) + "({0}: {1})", nameof(project), project?.Title);

            if (project == null)
            {
                return null;
            }

            // Returns an empty list for a project without tags; null is returned only for a null
            // project.
            return _databaseContextProxy.ExecuteDbFunc(context => context.CharacteristicTags.Where(t => t.ProjectId == project.Id).Include(t => t.LocalizedProperties).ToList());
        }

        public ICollection<CharacteristicTag> GetUsed(Project project)
        {
            _logger.Trace(nameof(GetUsed) + "({0}: {1})", nameof(project), project?.Title);

            if (project == null)
            {
                return null;
            }

            // Collects the distinct tag Ids referenced by any non-deleted characteristic in the
            // whole database, not only in this project; the join below restricts the result to the
            // project.
            var idColl = _databaseContextProxy.ExecuteDbFunc(context =>
                context.Characteristics
                    .Include(characteristic => characteristic.TaggedCharacteristics)
                    .Where(c => !c.Deleted && c.TaggedCharacteristics.Any())
                    .SelectMany(c => c.TaggedCharacteristics)
                    .Select(tc => tc.CharacteristicTagId)
                    .Distinct()
                    .ToList());
            // The join runs in memory on a second query's results and keeps each project tag whose
            // Id is in idColl. Because idColl is distinct, each tag appears at most once. Example:
            // project tags A, B, C and used Ids {B, X} give [B].
            return Get(project).Join(idColl, inProject => inProject.Id, used => used, (inProject, used) => inProject).ToList();
        }

        public void Delete(CharacteristicTag tag, bool publishEvent = true)
        {
            _logger.Trace(nameof(Delete) + "({0}: {1})", nameof(CharacteristicTag), tag?.FriendlyName);

            if (tag == null)
            {
                return;
            }

            // The tag is looked up again by Id so this context removes its own tracked entity; a
            // tag that is no longer stored makes the callback return false.
            var dbOpsSucded = _databaseContextProxy.TryExecuteDbOperation(context =>
            {
                var dbTag = context.CharacteristicTags.FirstOrDefault(f => f.Id == tag.Id);
                if (dbTag == null)
                {
                    return false;
                }

                context.CharacteristicTags.Remove(dbTag);
                context.SaveChanges();

                return true;
            });

            // The event is published only when the caller asked for it and the delete was saved.
            if (publishEvent && dbOpsSucded)
            {
                _eventAggregator.PublishEvent(new CharacteristicTagsUpdatedEvent());
            }
        }

        public void Add(CharacteristicTag tag, Project project, bool publishEvent = true)
        {
            _logger.Trace(nameof(Add) + "({0}: {1}, {2} {3})", nameof(CharacteristicTag), tag?.FriendlyName, nameof(project), project?.Title);

            if (tag == null)
            {
                return;
            }

            if (project == null)
            {
                return;
            }

            var dbOpsSucded = _databaseContextProxy.TryExecuteDbOperation(context =>
              {
                  var projectToUpdate = context.Projects
                      .Include(p => p.CharacteristicTags)
                      .FirstOrDefault(p => p.Id == project.Id);

                  // An unknown project stops here, so no tag is inserted and no event is
                  // published.
                  if (projectToUpdate == null)
                  {
                      return false;
                  }

                  // A tag that comes with its Id (start parameters) is new all the same.
                  context.CharacteristicTags.Add(tag);
                  // The caller's tag object is added to the context and to the project's
                  // collection, so EF inserts it and associates it with that project in one
                  // SaveChanges.
                  projectToUpdate.CharacteristicTags.Add(tag);
                  context.SaveChanges();

                  return true;
              });
            if (publishEvent && dbOpsSucded)
            {
                _eventAggregator.PublishEvent(new CharacteristicTagsUpdatedEvent());
            }
        }

        /// <summary>
        /// Links each characteristic with events turned off, then publishes one
        /// CharacteristicsUpdatedTagsEvent for the whole collection, whatever each single link
        /// returned.
        /// </summary>
        public void Add(CharacteristicTag tag, ICollection<Characteristic> characteristics)
        {
            if (characteristics != null && tag != null)
            {
                _logger.Info($"Add tag '{tag.FriendlyName}' to characteristics: {string.Join(", ", characteristics.Select(c => c.Id))}");

                foreach (var characteristic in characteristics)
                {
                    Add(tag, characteristic, false);
                }

                var evt = new CharacteristicsUpdatedTagsEvent(characteristics);
                _eventAggregator.PublishEvent(evt);
            }
        }

        public void Add(CharacteristicTag tag, Characteristic characteristic, bool publishEvent)
        {
            if (tag is null || characteristic is null)
            {
                return;
            }

            var dbOpsSucded = _databaseContextProxy.TryExecuteDbOperation(context =>
            {
                // The characteristic is reloaded with its links so an existing link can be found
                // and the links can be cleared.
                var characteristicToUpdate = context.Characteristics
                    .Include(x => x.TaggedCharacteristics)
                    .FirstOrDefault(x => x.Id.Equals(characteristic.Id));
                if (characteristicToUpdate is null)
                {
                    return false;
                }

                var existingTaggedCharacteristic = characteristicToUpdate.TaggedCharacteristics
                .FirstOrDefault(x => x.CharacteristicTagId.Equals(tag.Id));
                // When the link already exists nothing is added, but SaveChanges still runs and
                // true is returned, so the event is still published.
                if (existingTaggedCharacteristic is null)
                {
                    // With multiple tags disallowed, every existing link is removed first.
                    // Example: a characteristic tagged {A} that gets B ends with {B}; with the
                    // setting on it ends with {A, B}.
                    if (!_settingsManager.Settings.AllowMultipleCharacteristicTags)
                    {
                        characteristicToUpdate.TaggedCharacteristics.Clear();
                    }
                    var taggedCharacteristic = new TaggedCharacteristic
                    {
                        CharacteristicId = characteristicToUpdate.Id,
                        CharacteristicTagId = tag.Id
                    };
                    characteristicToUpdate.TaggedCharacteristics.Add(taggedCharacteristic);
                }
                context.SaveChanges();

                return true;
            });
            if (!publishEvent || !dbOpsSucded)
            {
                return;
            }

            // The event carries the caller's characteristic instance, not the entity reloaded
            // inside the callback.
            var evt = new CharacteristicsUpdatedTagsEvent(new List<Characteristic>() { characteristic });
            _eventAggregator.PublishEvent(evt);
        }

        /// <summary>
        /// Returns true only when the stored tag exists, differs from the given one and SaveChanges
        /// wrote at least one row.
        /// </summary>
        public bool Update(CharacteristicTag tag, bool publishEvent = true)
        {
            _logger.Trace(nameof(Update) + "({0}: {1})", nameof(CharacteristicTag), tag?.FriendlyName);

            if (tag is null)
            {
                return false;
            }

            var result = _databaseContextProxy.TryExecuteDbOperation(context =>
            {
                var dbTag = context.CharacteristicTags.Include(f => f.LocalizedProperties).FirstOrDefault(f => f.Id == tag.Id);
                if (dbTag == null)
                {
                    return false;
                }

                // CharacteristicTag's own Equals decides whether anything is copied; equal tags
                // cause no write and a false result.
                var anyChanges = !tag.Equals(dbTag);
                if (anyChanges)
                {
                    // Only ColorString, Priority, MappedIcpIds and the localized properties are
                    // copied; other properties of the stored tag stay as they are.
                    dbTag.ColorString = tag.ColorString;
                    dbTag.Priority = tag.Priority;
                    dbTag.MappedIcpIds = tag.MappedIcpIds;

                    UpdateLocalizedProperties(dbTag.LocalizedProperties, tag.LocalizedProperties);

                    // anyChanges is reassigned so that differences which produce no database rows
                    // still give false.
                    anyChanges = context.SaveChanges() > 0;
                }

                return anyChanges;
             });

            if (publishEvent && result)
            {
                _eventAggregator.PublishEvent(new CharacteristicTagsUpdatedEvent());
            }

            return result;
        }

        /// <summary>
        /// Sets or clears a single tag on many characteristics: newValue true adds the link, false
        /// removes it.
        /// </summary>
        public void ToggleCharacteristicsTag(ICollection<Characteristic> characteristics, CharacteristicTag tag, bool newValue)
        {
            _logger.Trace(nameof(ToggleCharacteristicsTag));
            if (characteristics == null || tag == null || tag.Id == Guid.Empty)
            {
                return;
            }

            var characteristicsToUpdate = _databaseContextProxy.ExecuteDbFunc(context =>
            {
                // Loads every characteristic with its links and tags into memory, then keeps those
                // whose Id matches one of the given characteristics.
                var ctsToUpdate = context.Characteristics
                    .Include(x => x.TaggedCharacteristics)
                        .ThenInclude(t => t.CharacteristicTag)
                    .ToList()
                    .Where(c => characteristics.Any(x => x.Id.Equals(c.Id)))
                    .ToList();

                foreach (var characteristic in ctsToUpdate)
                {
                    var tagExists = characteristic.TaggedCharacteristics.Any(x => x.CharacteristicTagId.Equals(tag.Id));

                    // Only two of the four cases change anything: an existing link with newValue
                    // false is removed, and a missing link with newValue true is added. The other
                    // cases leave the characteristic as it is.
                    if (tagExists && !newValue)
                    {
                        var ef = characteristic.TaggedCharacteristics.FirstOrDefault(tc => tc.CharacteristicTagId.Equals(tag.Id));
                        if (ef != null)
                        {
                            characteristic.TaggedCharacteristics.Remove(ef);
                        }
                    }
                    else if (!tagExists && newValue)
                    {
                        // Same rule as in the single Add: without multiple tags, the new link
                        // replaces all existing ones.
                        if (!_settingsManager.Settings.AllowMultipleCharacteristicTags)
                        {
                            characteristic.TaggedCharacteristics.Clear();
                        }
                        var taggedCharacteristic = new TaggedCharacteristic
                        {
                            CharacteristicId = characteristic.Id,
                            CharacteristicTagId = tag.Id
                        };
                        characteristic.TaggedCharacteristics.Add(taggedCharacteristic);
                    }
                }
                context.SaveChanges();

                return ctsToUpdate;
            });

            // The event is published with the reloaded characteristics even when no link changed.
            _eventAggregator.PublishEvent(new CharacteristicsUpdatedTagsEvent(characteristicsToUpdate));
        }

        /// <summary>
        /// Removes every link of the given characteristics; the tags themselves stay stored.
        /// </summary>
        public void RemoveAllTags(ICollection<Characteristic> characteristics)
        {
            if (characteristics is null)
            {
                return;
            }

            _logger.Info($"Remove tags from characteristics: {string.Join(", ", characteristics.Select(c => c.Id))}");

            _databaseContextProxy.ExecuteDbOperation(context =>
            {
                // AsEnumerable loads all join rows and filters them in memory against the given
                // characteristic Ids.
                var taggedCharacteristics = context.TaggedCharacteristics.AsEnumerable().Where(cf => characteristics.Any(c => c.Id == cf.CharacteristicId)).ToList();
                context.TaggedCharacteristics.RemoveRange(taggedCharacteristics);
                context.SaveChanges();
            });

            // The event carries the caller's collection rather than reloaded entities.
            _eventAggregator.PublishEvent(new CharacteristicsUpdatedTagsEvent(characteristics));
        }

        /// <summary>
        /// Merges newTags into sourceTags by LanguageCode. Matching entries get Name and
        /// Description copied, new languages are added, and languages missing from newTags are
        /// removed. Example: source {de, en} and new {en, fr} update en, add fr and remove de.
        /// </summary>
        private static void UpdateLocalizedProperties(ICollection<LocalizedCharacteristicTag> sourceTags, ICollection<LocalizedCharacteristicTag> newTags)
        {
            if (sourceTags is null || newTags is null)
            {
                return;
            }

            foreach (var newTag in newTags.WhereNotNull())
            {
                var localized = sourceTags.FirstOrDefault(l => l.LanguageCode == newTag.LanguageCode);
                if (localized is null)
                {
                    // The new object itself goes into the tracked collection, so EF inserts it
                    // when the caller saves.
                    sourceTags.Add(newTag);
                    continue;
                }

                localized.Name = newTag.Name;
                localized.Description = newTag.Description;
            }

            // ToList takes a snapshot first, because removing items from sourceTags while the
            // Where still enumerates it would change the collection during enumeration.
            foreach (var remove in sourceTags.Where(l => newTags.All(newl => newl.LanguageCode != l.LanguageCode)).ToList())
            {
                sourceTags.Remove(remove);
            }
        }

        /// <summary>
        /// Deletes every tag of the project in one SaveChanges; unlike Delete, it publishes no
        /// event.
        /// </summary>
        public void DeleteAll(Project project)
        {
            _logger.Trace(nameof(Get) + "({0}: {1})", nameof(project), project?.Title);

            if (project == null)
            {
                return;
            }

            _databaseContextProxy.ExecuteDbOperation(context =>
            {
                // Selection is by ProjectId alone, so tags of other projects are left untouched.
                var projectTags = context.CharacteristicTags.Where(ct => ct.ProjectId == project.Id).ToList();
                context.CharacteristicTags.RemoveRange(projectTags);
                context.SaveChanges();
            });
        }
    }
}
