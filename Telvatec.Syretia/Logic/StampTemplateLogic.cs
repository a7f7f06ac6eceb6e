/*
 * Reads and changes stamp templates through the DatabaseContextProxy, with each query or change
 * running inside one delegate handed to the proxy. Reads use no-tracking queries and return lists
 * that are detached from the context. Add, Update and Delete load the tracked entities, change
 * them and save, then publish the matching template event through the event aggregator only when
 * the operation returned true and publishEvent is set. The collection Update calls the single
 * Update once per item. On null input, Add and Delete return false, while both Update overloads
 * throw.
 */
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.Data.DatabaseContext;
using Telvatec.Syretia.Logic.Events;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telvatec.Syretia.Logic
{
    /// <summary>
    /// Reads and changes the stamp templates of a project in the project database. The CAD
    /// documents follow through the template events.
    /// </summary>
    public class StampTemplateLogic : IStampTemplateLogic
    {
        /// <summary>
        /// Receives the added, updated and deleted events once a change has been saved.
        /// </summary>
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Runs every database access in this class, each inside its own delegate.
        /// </summary>
        private readonly DatabaseContextProxy _databaseContextProxy;
        private readonly ILogging _logger;

        /// <summary>
        /// All three dependencies are required; a null argument throws at construction.
        /// </summary>
        public StampTemplateLogic(ILogging logger, IEventAggregator eventAggregator, DatabaseContextProxy databaseContextProxy)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _eventAggregator = eventAggregator ?? throw new ArgumentNullException(nameof(eventAggregator));
            _databaseContextProxy = databaseContextProxy ?? throw new ArgumentNullException(nameof(databaseContextProxy));
        }

        /// <summary>
        /// Includes the localized properties so that names and descriptions come with each
        /// template; the query is untracked, so changes to the result are not saved.
        /// </summary>
        public ICollection<StampTemplate> Get(Guid projectId)
        {
            _logger.Trace("{0}(project:{1})", nameof(Get), projectId);

            return _databaseContextProxy.ExecuteDbFunc(
                context => context.StampTemplates
                    .AsNoTracking()
                    .Include(t => t.LocalizedProperties)
                    .Where(t => t.ProjectId == projectId)
                    .ToList());
        }

        /// <summary>
        /// True when at least one special category of the project points at the template; false
        /// when either argument is null.
        /// </summary>
        public bool IsAssignedToAnyCategory(StampTemplate template, Project project)
        {
            return GetAssignedCategories(template, project).Any();
        }

        public List<SpecialCategory> GetAssignedCategories(StampTemplate template, Project project)
        {
            // Null input gives an empty list without querying the database.
            if (template == null || project == null)
            {
                return new List<SpecialCategory>();
            }

            // A category matches only when both its project id and its template id agree, and the
            // trailing ?? turns a null result from the proxy into an empty list.
            return _databaseContextProxy.ExecuteDbFunc(
                context => context.SpecialCategories
                    .AsNoTracking()
                    .Include(c => c.LocalizedProperties)
                    .Where(c => c.ProjectId == project.Id && c.StampTemplateId == template.Id)
                    .ToList()) ?? new List<SpecialCategory>();
        }

        /// <summary>
        /// Returns false when nothing was saved: null template, empty project id, or a project id
        /// that is not in the database.
        /// </summary>
        public bool Add(StampTemplate stampTemplate, Guid projectId, bool publishEvent = true)
        {
            _logger.Trace("{0}({1}, {2})", nameof(Add), stampTemplate?.Id, projectId);

            // An empty project id is rejected here, before any database access.
            if (stampTemplate == null || projectId.Equals(Guid.Empty))
            {
                return false;
            }

            bool added = _databaseContextProxy.TryExecuteDbOperation(
                context =>
                {
                    // The project's template collection is loaded so that the new template can be
                    // appended to it.
                    Project project = context.Projects
                        .Include(p => p.StampTemplates)
                        .FirstOrDefault(p => p.Id.Equals(projectId));
                    // With an unknown project the delegate returns false before saving, so no
                    // event is published.
                    if (project == null)
                    {
                        return false;
                    }

                    // Gives the project an empty collection when none was loaded, so that Add does
                    // not hit null.
                    project.StampTemplates ??= new List<StampTemplate>();
                    // A template that comes with its Id (the settings page) is new all the same.
                    project.StampTemplates.Add(context.StampTemplates.Add(stampTemplate).Entity);
                    context.SaveChanges();
                    return true;
                });

            // Published only after the save succeeded.
            if (added && publishEvent)
            {
                // The event carries the caller's object, not the tracked entity.
                _eventAggregator.PublishEvent(new StampTemplateAddedEvent(stampTemplate));
            }

            return added;
        }

        /// <summary>
        /// Copies the editable fields onto the stored template with the same Id; returns false when
        /// no template has that Id.
        /// </summary>
        public bool Update(StampTemplate stampTemplate, bool publishEvent = true)
        {
            _logger.Trace("{0}({1})", nameof(Update), stampTemplate?.Id);

            // Unlike Add and Delete, a null template throws instead of returning false.
            if (stampTemplate == null)
            {
                throw new ArgumentNullException(nameof(stampTemplate));
            }

            bool updated = _databaseContextProxy.TryExecuteDbOperation(
                context =>
                {
                    StampTemplate entity = context.StampTemplates
                        .Include(t => t.LocalizedProperties)
                        .FirstOrDefault(t => t.Id == stampTemplate.Id);
                    if (entity == null)
                    {
                        return false;
                    }

                    // Only these fields are copied; the Id and the project link of the stored
                    // entity stay as they are.
                    entity.Radius = stampTemplate.Radius;
                    entity.Form = stampTemplate.Form;
                    entity.DefaultPosition = stampTemplate.DefaultPosition;
                    entity.MinDistanceForConnectionLine = stampTemplate.MinDistanceForConnectionLine;
                    entity.DistanceToText = stampTemplate.DistanceToText;
                    // Alpha also holds the connection line thickness.
                    entity.Alpha = stampTemplate.Alpha;
                    entity.FillStamp = stampTemplate.FillStamp;
                    entity.ColorString = stampTemplate.ColorString;

                    // Localized entries are matched by language code; new ones are added.
                    entity.LocalizedProperties ??= new List<LocalizedStampTemplate>();
                    // Stored entries missing from the input are kept. For example, stored en and
                    // de with input de and fr updates de, adds fr and leaves en unchanged.
                    foreach (LocalizedStampTemplate localized in stampTemplate.LocalizedProperties ?? new List<LocalizedStampTemplate>())
                    {
                        LocalizedStampTemplate entityLocalized = entity.LocalizedProperties.FirstOrDefault(l => l.LanguageCode == localized.LanguageCode);
                        if (entityLocalized != null)
                        {
                            entityLocalized.Name = localized.Name;
                            entityLocalized.Description = localized.Description;
                        }
                        else
                        {
                            entity.LocalizedProperties.Add(new LocalizedStampTemplate
                            {
                                LanguageCode = localized.LanguageCode,
                                Name = localized.Name,
                                Description = localized.Description
                            });
                        }
                    }

                    context.SaveChanges();
                    return true;
                });

            if (updated && publishEvent)
            {
                // The event carries the caller's template with its values, not the entity that was
                // loaded.
                _eventAggregator.PublishEvent(new StampTemplateUpdatedEvent(stampTemplate));
            }

            return updated;
        }

        /// <summary>
        /// Results of the single updates are dropped, so a template whose Id is not found is
        /// skipped silently.
        /// </summary>
        public void Update(ICollection<StampTemplate> stampTemplates, bool publishEvent = true)
        {
            _logger.Trace("{0}", nameof(Update));

            if (stampTemplates == null)
            {
                throw new ArgumentNullException(nameof(stampTemplates));
            }

            // Each template is saved on its own; a null item throws partway through, and the items
            // before it stay saved.
            foreach (StampTemplate stampTemplate in stampTemplates)
            {
                Update(stampTemplate, publishEvent);
            }
        }

        /// <summary>
        /// Returns false for a null template or an Id that is not in the database.
        /// </summary>
        public bool Delete(StampTemplate stampTemplate, bool publishEvent = true)
        {
            _logger.Trace("{0}({1})", nameof(Delete), stampTemplate?.Id);

            if (stampTemplate == null)
            {
                return false;
            }

            bool deleted = _databaseContextProxy.TryExecuteDbOperation(
                context =>
                {
                    // The CAD template references are loaded together with the template, so the
                    // context tracks them when it is removed.
                    StampTemplate entity = context.StampTemplates
                        .Include(t => t.LocalizedProperties)
                        .Include(t => t.ReferencedCadStampTemplates)
                        .FirstOrDefault(t => t.Id == stampTemplate.Id);
                    if (entity == null)
                    {
                        return false;
                    }

                    // The database cascades to the categories, stamps and CAD references of the
                    // template.
                    context.StampTemplates.Remove(entity);
                    context.SaveChanges();
                    return true;
                });

            if (deleted && publishEvent)
            {
                // The event carries the caller's object, since the entity is gone after the save.
                _eventAggregator.PublishEvent(new StampTemplateDeletedEvent(stampTemplate));
            }

            return deleted;
        }
    }
}
