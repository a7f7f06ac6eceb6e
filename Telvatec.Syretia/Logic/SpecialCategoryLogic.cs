/*
 * Reads, adds and updates special categories through a database context proxy, publishing an event
 * after each write. Reads use untracked queries. Add attaches the category to its project before
 * publishing. Both Update overloads go through UpdateCore, which loads the tracked row, copies
 * changed fields and merges translations. The batch overload also rewrites every stamp's template
 * id, and it publishes only when something was saved.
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
	public class SpecialCategoryLogic : ISpecialCategoryLogic
	{
		private readonly IEventAggregator _eventAggregator;
		private readonly DatabaseContextProxy _databaseContextProxy;
		private readonly IDatabaseContextFactory _databaseContextFactory;
		private readonly ILogging _logger;

		public SpecialCategoryLogic(
			ILogging logger,
			IEventAggregator eventAggregator,
			IMasterData masterData,
			DatabaseContextProxy databaseContextProxy,
			IDatabaseContextFactory databaseContextFactory)
		{
			if(masterData == null)
			{
				throw new ArgumentNullException(nameof(masterData));
			}

			_logger = logger ?? throw new ArgumentNullException(nameof(logger));
			_eventAggregator = eventAggregator ?? throw new ArgumentNullException(nameof(eventAggregator));
			_databaseContextProxy = databaseContextProxy ?? throw new ArgumentNullException(nameof(databaseContextProxy));
			_databaseContextFactory = databaseContextFactory ?? throw new ArgumentNullException(nameof(databaseContextFactory));
		}

		/// <summary>
		/// Results come highest Priority first. They are untracked, so editing them changes nothing
		/// until passed to Update.
		/// </summary>
		public ICollection<SpecialCategory> GetList(Guid projectId)
		{
			_logger.Trace("{0}(project:{1})", nameof(GetList), projectId);

			return _databaseContextProxy.ExecuteDbFunc(
				context => context.SpecialCategories
					.AsNoTracking()
					.Include(c => c.LocalizedProperties)
					.Include(c => c.StampTemplate)
					.Where(s => s.ProjectId == projectId)
					.OrderByDescending(x => x.Priority)
					.ToList());
		}

		public SpecialCategory Get(Guid id)
		{
			_logger.Trace("{0}(id:{1})", nameof(Get), id);

			// An empty id returns null without querying, the same result as an id with no matching
			// row.
			if(id.Equals(Guid.Empty))
			{
				return null;
			}

			return _databaseContextProxy.ExecuteDbFunc(
				context => context
					.SpecialCategories
					.AsNoTracking()
					.Include(s => s.StampTemplate)
					.ThenInclude(st => st.ReferencedCadStampTemplates)
					.FirstOrDefault(s => s.Id.Equals(id)));
		}

		public void Add(SpecialCategory specialCategory, Guid projectId)
		{
			_logger.Trace("{0} ({1}, {2})",
				nameof(Add),
				specialCategory?.FriendlyName,
				projectId);

			// A null category or an empty project id returns silently with no event, whereas
			// Update throws on null.
			if(specialCategory == null)
			{
				return;
			}

			if(projectId.Equals(Guid.Empty))
			{
				return;
			}

			Project project = null;

			// add to DB
			try
			{
				_databaseContextProxy.ExecuteDbOperation(
					context =>
					{
						// Assigned inside the lambda so the loaded project, or null, can be passed
						// to the event after the operation finishes.
						project =
							context
								.Projects
								.Include(x => x.SpecialCategories)
								.FirstOrDefault(x => x.Id.Equals(projectId));

						// If the project is not found, nothing is added, but the added event is
						// still published with a null project. A category that comes with its Id
						// is new all the same.
						project?.SpecialCategories.Add(context.SpecialCategories.Add(specialCategory).Entity);

						context.SaveChanges();
					});
			}
			catch(Exception ex)
			{
				// Rethrowing means no added event is published when the insert fails.
				_logger.Error(ex, "Cannot add specialCategory");
				throw;
			}

			// send event
			var changeSetEvent = new SpecialCategoryAddedEvent(specialCategory, project);

			_eventAggregator.PublishEvent(changeSetEvent);
		}

		public void Update(SpecialCategory specialCategory)
		{
			_logger.Trace("{0}(specialCategory:{1})", nameof(Update), specialCategory?.FriendlyName);

			if(specialCategory == null)
			{
				throw new ArgumentNullException(nameof(specialCategory));
			}

			_databaseContextProxy.ExecuteDbOperation(
				context =>
				{
					// SaveChanges runs only when an existing row differed. The updated event below
					// is still published when nothing changed or the id was not found.
					if(UpdateCore(specialCategory, context))
					{
						context.SaveChanges();
					}
				});

			var changeSetEvent = new SpecialCategoryUpdatedEvent(specialCategory);
			_eventAggregator.PublishEvent(changeSetEvent);
		}

		public void Update(IEnumerable<SpecialCategory> specialCategories)
		{
			_logger.Trace("{0}", nameof(Update));

			if(specialCategories == null)
			{
				throw new ArgumentNullException(nameof(specialCategories));
			}

			if(_databaseContextProxy.ExecuteDbFunc(
				context =>
				{
					// The non-short-circuit | makes UpdateCore run for every category. For
					// [changed, unchanged, changed] this gives false|true, true|false, true|true,
					// and all three run. With || the later two would be skipped.
					var changesApplied = specialCategories.Aggregate(
						false,
						(current, specialCategory) => current | UpdateCore(specialCategory, context));

					if(changesApplied == false)
					{
						return false;
					}

					// Loads all stamps, not only those of the updated categories. A stamp whose
					// characteristic or category is missing gets Guid.Empty.
					var stamps = context.Stamps
						.Include(s => s.Characteristic)
						.ThenInclude(c => c.SpecialCategory)
						.ToList();

					foreach(var stamp in stamps)
					{
						stamp.StampTemplateId = stamp.Characteristic?.SpecialCategory?.StampTemplateId ?? Guid.Empty;
					}

					// The batch event is published only when SaveChanges reports written entries.
					return context.SaveChanges() > 0;
				}))
			{
				_eventAggregator.PublishEvent(new SpecialCategoriesUpdatedEvent());
			}
		}

		private static bool UpdateCore(SpecialCategory specialCategory, DatabaseContext context)
		{
			// The query is tracked, so edits made to the returned entity are saved by the caller's
			// SaveChanges.
			var entitySpecialCategoryCategory = context
				.SpecialCategories
				.Include(x => x.LocalizedProperties)
				.Where(x => x != null)
				.FirstOrDefault(x => x.Id == specialCategory.Id);

			var result = ModifySpecialCategory(specialCategory, entitySpecialCategoryCategory);

			// Translations are merged only when the main fields differ by Equals, so a change
			// confined to LocalizedProperties may not be applied.
			if(result && entitySpecialCategoryCategory != null)
			{
				ModifyLocalizedSpecialCategory(specialCategory.LocalizedProperties, entitySpecialCategoryCategory.LocalizedProperties);
			}

			return result;
		}

		private static bool ModifySpecialCategory(
			SpecialCategory specialCategory,
			SpecialCategory entitySpecialCategoryCategory)
		{
			if(entitySpecialCategoryCategory == null)
			{
				return false;
			}

			// Only FriendlyName, StampTemplateId, ParentCategory and Priority are copied. Whatever
			// Equals compares beyond these is not written.
			var result = !specialCategory.Equals(entitySpecialCategoryCategory);

			if(result)
			{
				entitySpecialCategoryCategory.FriendlyName = specialCategory.FriendlyName;
				entitySpecialCategoryCategory.StampTemplateId = specialCategory.StampTemplateId;
				entitySpecialCategoryCategory.ParentCategory = specialCategory.ParentCategory;
				entitySpecialCategoryCategory.Priority = specialCategory.Priority;
			}

			return result;
		}

		private static void ModifyLocalizedSpecialCategory(
			ICollection<LocalizedSpecialCategory> newSpecialCategories,
			ICollection<LocalizedSpecialCategory> entitySpecialCategoryCategory)
		{
			foreach(var newspecialCategory in newSpecialCategories)
			{
				// Entries are matched by LanguageCode, and the first match is updated. Stored
				// languages absent from the new set are kept, not removed.
				var specialCategory = entitySpecialCategoryCategory.FirstOrDefault(c => c.LanguageCode == newspecialCategory.LanguageCode);

				if(specialCategory != null)
				{
					specialCategory.Description = newspecialCategory.Description;
					specialCategory.Name = newspecialCategory.Name;
				}
				else
				{
					// An unmatched language is added as the given instance.
					entitySpecialCategoryCategory.Add(newspecialCategory);
				}
			}
		}
	}
}
