/*
 * Stores, reads and changes the inspection plan versions of a project through the database proxy,
 * and also proposes the next version label and merges stored attributes with the attributes from
 * settings. Add, Update, Delete and SetAttribute write inside a proxy call and then publish an
 * added, updated or deleted event through the event aggregator. Add and Update publish nothing
 * when the proxy reports false. The read methods use no-tracking queries and finish filtering or
 * sorting in memory. Delete first removes each document version through the document version
 * logic, then the plan version itself, and reports progress before and after. GetNextFreeVersion
 * relies on Get(project) returning versions sorted by the shared VersionComparer.
 */
using Telvatec.Syretia.Cad.Contract;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.CrossCutting.Settings;
using Telvatec.Syretia.Data.DatabaseContext;
using Telvatec.Syretia.Logic.Events;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using static System.Globalization.CultureInfo;

namespace Telvatec.Syretia.Logic
{
    public class InspectionPlanVersionLogic : IInspectionPlanVersionLogic
    {
        private readonly DatabaseContextProxy _databaseContextProxy;
        private readonly IDocumentVersionLogic _documentVersionLogic;
        private readonly IEventAggregator _eventAggregator;
        private readonly ILocalization _localization;
        private readonly ILogging _logger;
        private readonly ISettingsManager _settingsManager;

        /// <summary>
        /// Every dependency is required, and a null argument throws ArgumentNullException.
        /// </summary>
        public InspectionPlanVersionLogic(ILogging logger, ILocalization localization, IEventAggregator eventAggregator,
            DatabaseContextProxy databaseContextProxy, IDocumentVersionLogic documentVersionLogic, ISettingsManager settingsManager)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _localization = localization ?? throw new ArgumentNullException(nameof(localization));
            _eventAggregator = eventAggregator ?? throw new ArgumentNullException(nameof(eventAggregator));
            _databaseContextProxy = databaseContextProxy ?? throw new ArgumentNullException(nameof(databaseContextProxy));
            _documentVersionLogic = documentVersionLogic ?? throw new ArgumentNullException(nameof(documentVersionLogic));
            _settingsManager = settingsManager ?? throw new ArgumentNullException(nameof(settingsManager));
        }

        public void Add(InspectionPlanVersion planVersion, Project project)
        {
            _logger.Info($"Add InspectionPlanVersion {planVersion.Title} ({planVersion.Version})");

            if (planVersion == null) throw new ArgumentNullException(nameof(planVersion));
            if (string.IsNullOrEmpty(planVersion.Title))
                throw new ArgumentException("InspectionPlanVersion Title must not be null or empty", nameof(planVersion));
            if (string.IsNullOrEmpty(planVersion.Version))
                throw new ArgumentException("InspectionPlanVersion Version must not be null or empty", nameof(planVersion));

            // Both the navigation and the foreign key are set, so the entity points at the project
            // whichever one EF reads.
            planVersion.Project = project ?? throw new ArgumentNullException(nameof(project));
            planVersion.ProjectId = project.Id;
            if (!_databaseContextProxy.TryExecuteDbOperation(context =>
            {
                Project dbProject = context.Projects.Include(p => p.InspectionPlanVersions).FirstOrDefault(p => p.Id.Equals(project.Id));
                if (dbProject == null) return false;
                // The caller's project gets a collection when it has none, so the caller's object
                // graph also shows the new version.
                if (project.InspectionPlanVersions == null) project.InspectionPlanVersions = new List<InspectionPlanVersion>();

                project.InspectionPlanVersions.Add(planVersion);
                // Adding to the tracked project's collection is what makes SaveChanges insert
                // planVersion.
                dbProject.InspectionPlanVersions.Add(planVersion);

                context.SaveChanges();
                return true;
            }))
            {
                // False means the project was not found or the operation did not succeed, and no
                // added event is published.
                return;
            }

            var args = new InspectionPlanVersionAddedEvent(planVersion);
            _eventAggregator.PublishEvent(args);
        }

        /// <summary>
        /// Copies the scalar fields onto the tracked entity, then reconciles the attributes so the
        /// stored set matches planVersion.Attributes.
        /// </summary>
        public void Update(InspectionPlanVersion planVersion)
        {
            _logger.Info($"Update InspectionPlanVersion {planVersion.Title} ({planVersion.Version})");

            if (planVersion == null) throw new ArgumentNullException(nameof(planVersion));
            if (planVersion.Id == Guid.Empty)
                throw new ArgumentException("InspectionPlanVersion ID must not be empty", nameof(planVersion));
            if (string.IsNullOrEmpty(planVersion.Title))
                throw new ArgumentException("InspectionPlanVersion Title must not be null or empty", nameof(planVersion));
            if (string.IsNullOrEmpty(planVersion.Version))
                throw new ArgumentException("InspectionPlanVersion Version must not be null or empty", nameof(planVersion));

            if (!_databaseContextProxy.TryExecuteDbOperation(context =>
            {
                InspectionPlanVersion dbInspectionPlanVersion = context.InspectionPlanVersions.FirstOrDefault(i => i.Id == planVersion.Id);
                if (dbInspectionPlanVersion == null) return false;

                dbInspectionPlanVersion.Title = planVersion.Title;
                dbInspectionPlanVersion.Version = planVersion.Version;
                dbInspectionPlanVersion.Description = planVersion.Description;
                dbInspectionPlanVersion.CustomProperties = planVersion.CustomProperties;

                // The stored attributes are loaded as tracked entities, so removing them or
                // changing their values below is persisted by SaveChanges.
                List<InspectionPlanVersionAttribute> dbAttributes = [.. context.InspectionPlanVersionAttributes.Where(a => a.InspectionPlanVersionId == planVersion.Id)];

                var areEqual = new JustByKeyComparer();
                // Except with the comparer gives stored attributes without an incoming match
                // (delete), incoming ones without a stored match (add), and the stored ones that
                // remain (update). Except also drops duplicates as the comparer judges them.
                List<InspectionPlanVersionAttribute> toBeDeleted = [.. dbAttributes.Except(planVersion.Attributes, areEqual)];
                List<InspectionPlanVersionAttribute> toBeAdded = [.. planVersion.Attributes.Except(dbAttributes, areEqual)];
                List<InspectionPlanVersionAttribute> updatedAttributes = [.. dbAttributes.Except(toBeDeleted, areEqual)];

                context.RemoveRange(toBeDeleted);
                if (toBeAdded.Any())
                {
                    // When the navigation is null, the new list becomes the collection; otherwise
                    // each new attribute is appended to the tracked collection.
                    if (dbInspectionPlanVersion.Attributes == null) dbInspectionPlanVersion.Attributes = toBeAdded;
                    else foreach (InspectionPlanVersionAttribute attribute in toBeAdded) dbInspectionPlanVersion.Attributes.Add(attribute);
                }
                // Each kept stored attribute takes the value of the incoming attribute with the
                // same Key. If no incoming attribute has that Key, the stored value stays as it
                // is.
                foreach (InspectionPlanVersionAttribute attribute in updatedAttributes)
                {
                    InspectionPlanVersionAttribute newAttribute = planVersion.Attributes.FirstOrDefault(a => a.Key == attribute.Key);
                    if (newAttribute != null) attribute.Value = newAttribute.Value;
                }

                context.SaveChanges();
                return true;
            }))
            {
                return;
            }

            var args = new InspectionPlanVersionUpdatedEvent(planVersion);
            _eventAggregator.PublishEvent(args);
        }

        /// <summary>
        /// Unlike Update, an empty ID, title or version makes this return silently, with no
        /// exception and no events.
        /// </summary>
        public void Delete(InspectionPlanVersion planVersion)
        {
            _logger.Info($"Delete InspectionPlanVersion {planVersion.Title} ({planVersion.Version})");

            if (planVersion.Id == Guid.Empty)
                return;
            if (string.IsNullOrEmpty(planVersion.Title))
                return;
            if (string.IsNullOrEmpty(planVersion.Version))
                return;

            // Both the success path and the catch block publish ProgramProgressFinishedEvent, so
            // the progress that starts here is always closed once it has begun.
            _eventAggregator.PublishEvent(new ProgramProgressStartEvent("Progress_DeleteTestPlan"));
            
            try
            {
                // The loop runs over a copy, so it is unaffected if deleting a document version
                // changes planVersion.DocumentVersions.
                List<DocumentVersion> documentVersions = planVersion.DocumentVersions.ToList();
                foreach (DocumentVersion dv in documentVersions)
                {
                    _documentVersionLogic.Delete(dv);
                }

                _databaseContextProxy.ExecuteDbOperation(context =>
                {
                    // First throws InvalidOperationException when nothing matches. The catch block
                    // then logs the error and closes progress, and no deleted event is sent.
                    InspectionPlanVersion dbInspectionPlanVersion = context.InspectionPlanVersions.First(v => v == planVersion);
                    context.InspectionPlanVersions.Remove(dbInspectionPlanVersion);
                    context.SaveChanges();
                });
                
                _eventAggregator.PublishEvent<ProgramProgressFinishedEvent>(new(string.Empty));
                // The deleted event is sent only after the database removal has completed without
                // an exception.
                _eventAggregator.PublishEvent(new InspectionPlanVersionDeletedEvent(planVersion));
            }
            catch (Exception e)
            {
                _logger.Error(e);
                _eventAggregator.PublishEvent<ProgramProgressFinishedEvent>(new(string.Empty));
            }
        }

        /// <summary>
        /// Returns null for a null project. Otherwise it returns the project's versions with their
        /// document versions and referenced CAD stamps, sorted by Comparer.
        /// </summary>
        public List<InspectionPlanVersion> Get(Project project)
        {
            _logger.Trace();
            if (project == null) return null;

            List<InspectionPlanVersion> inspectionPlanVersions = _databaseContextProxy.ExecuteDbFunc(context =>
                context.InspectionPlanVersions.Include(i => i.DocumentVersions).ThenInclude(x => x.ReferencedCadStamps).AsNoTracking()
                    // EF Core issue: the first share of the request joins all relevant tables so that all attributes can be evaluated within the database. Until then, the second part
                    // cannot be done in the database because the join uses other tables than the first part. Therefore we need to deploy ToList and OrderBy so that only the first
                    // part is executed on DB but the rest in code.
                    .Where(i => i.ProjectId.Equals(project.Id))
                    .ToList()
                    .OrderBy(p => p, Comparer))
                .ToList();
            foreach (InspectionPlanVersion planVersion in inspectionPlanVersions)
            {
                // Document versions are reordered by title with NaturalOrderComparer, because the
                // database gives no order for the included collection.
                planVersion.DocumentVersions = planVersion.DocumentVersions.OrderBy(f => f.Title, NaturalOrderComparer.Instance).ToList();
                // The query does not load Project, so the caller's project is attached to each
                // result.
                planVersion.Project = project;
            }

            return inspectionPlanVersions;
        }

        /// <summary>
        /// AsEnumerable makes the database return every plan version with its document versions and
        /// stamps. Project, title and version are then matched in memory, with title and version
        /// ignoring case. Null or empty input returns null.
        /// </summary>
        public ICollection<InspectionPlanVersion> Get(Project project, string title, string version)
        {
            _logger.Trace();
            if (project == null) return null;
            if (string.IsNullOrEmpty(title)) return null;
            if (string.IsNullOrEmpty(version)) return null;

            return _databaseContextProxy.ExecuteDbFunc(context =>
                context.InspectionPlanVersions.Include(i => i.DocumentVersions).ThenInclude(x => x.ReferencedCadStamps).AsNoTracking().AsEnumerable()
                    .Where(i => i.ProjectId.Equals(project.Id) && i.Title.Equals(title, StringComparison.OrdinalIgnoreCase)
                        && i.Version.Equals(version, StringComparison.OrdinalIgnoreCase))
                    .ToList());
        }

        /// <summary>
        /// Works like the title overload but matches only project and version, ignoring case, so
        /// plan versions with different titles can be returned together.
        /// </summary>
        public List<InspectionPlanVersion> Get(Project project, string version)
        {
            _logger.Trace();
            if (project == null) return null;
            if (string.IsNullOrEmpty(version)) return null;

            return _databaseContextProxy.ExecuteDbFunc(context =>
                context.InspectionPlanVersions.Include(i => i.DocumentVersions).ThenInclude(x => x.ReferencedCadStamps).AsNoTracking().AsEnumerable()
                    .Where(i => i.ProjectId.Equals(project.Id) && i.Version.Equals(version, StringComparison.OrdinalIgnoreCase))
                    .ToList());
        }

        public string GetNextFreeVersion(Project project, string title = null)
        {
            _logger.Trace();
            if (project == null) return string.Empty;

            try
            {
                // The last entry of the sorted list is the highest version. A null title considers
                // every title; otherwise titles match without regard to case.
                InspectionPlanVersion lastVersion = Get(project).LastOrDefault(v => title == null || string.Equals(v.Title, title, StringComparison.OrdinalIgnoreCase));
                // A project with no matching version starts at "A".
                if (lastVersion == null) return "A";

                // Labels that VersionComparer treats as columns are incremented by converting to a
                // number, adding one and converting back.
                if (VersionComparer.IsColumn(lastVersion.Version))
                {
                    return VersionComparer.NumberToColumn(VersionComparer.ColumnToNumber(lastVersion.Version) + 1);
                }

                // reverse the string, take all digits from the left and reverse again
                char[] rndigits = lastVersion.Version.Reverse().TakeWhile(char.IsDigit).Reverse().ToArray();
                // A label without trailing digits gets "1" appended, for example "1.0a" becomes
                // "1.0a1".
                if (!rndigits.Any())
                    return (lastVersion.Version + "1");

                // For "rev09" the digits are "09" and the prefix is "rev". BigInteger parses 9 and
                // the result is "rev10". Leading zeros are lost, so "rev007" becomes "rev8", and
                // long digit runs cannot overflow.
                string rversionNumberless = lastVersion.Version.Substring(0, lastVersion.Version.Length - rndigits.Length);
                var num = BigInteger.Parse(new string(rndigits));

                return rversionNumberless + (num + 1).ToString(InvariantCulture);
            }
            catch (Exception e)
            {
                // Any failure, including one from Get, is logged and yields an empty string.
                _logger.Error(e);
            }

            return string.Empty;
        }

        /// <summary>
        /// Merges the stored attributes of a plan version with the attribute template from
        /// settings. Stored values overwrite the template values, and stored-only attributes are
        /// still returned.
        /// </summary>
        public IEnumerable<InspectionPlanVersionAttribute> GetAttributes(InspectionPlanVersion inspectionPlanVersion)
        {
            // A null plan version skips the database, so only the settings attributes are
            // returned.
            List<InspectionPlanVersionAttribute> dbAtts = inspectionPlanVersion != null
                ? _databaseContextProxy.ExecuteDbFunc(context =>
                      context.InspectionPlanVersionAttributes.AsNoTracking()
                          .Where(a => a.InspectionPlanVersionId == inspectionPlanVersion.Id).ToList())
                : null;
            // The settings attributes are cloned, so the value assignments below do not change the
            // objects held by settings.
            List<InspectionPlanVersionAttribute> settingAtts = _settingsManager.Settings.InspectionPlanVersionAttributes.Value?
                .Select(a => a.Clone()).ToList();

            // With nothing stored, the template is returned as it is. With no template, the stored
            // attributes are returned as they are.
            if (dbAtts == null || !dbAtts.Any()) return settingAtts;
            if (settingAtts == null || !settingAtts.Any()) return dbAtts;

            var areEqual = new JustByKeyComparer();
            IEnumerable<InspectionPlanVersionAttribute> toBeDeleted = dbAtts.Except(settingAtts, areEqual);
            IEnumerable<InspectionPlanVersionAttribute> toBeAdded = settingAtts.Except(dbAtts, areEqual);

            // Join pairs each stored attribute with every settings attribute of the same Key. The
            // stored value and owner ID are then copied onto the clone.
            var updateAtts =
                dbAtts.Join(settingAtts, db => db.Key, sett => sett.Key, (db, sett) => new { Db = db, Setting = sett }).ToList();
            foreach (var item in updateAtts)
            {
                item.Setting.Value = item.Db.Value;
                item.Setting.InspectionPlanVersionId = item.Db.InspectionPlanVersionId;
            }

            // Matched and settings-only attributes are sorted by Priority, highest first, then by
            // Key. Stored attributes with no settings counterpart are appended last, unsorted.
            return updateAtts.Select(i => i.Setting).Concat(toBeAdded).OrderByDescending(a => a.Priority).ThenBy(a => a.Key).Concat(toBeDeleted);
        }

        /// <summary>
        /// Adds the attribute when the plan version has none with its Key; otherwise it copies only
        /// the value onto the stored one. A missing plan version makes First throw, and the
        /// exception is logged with no event published.
        /// </summary>
        public void SetAttribute(InspectionPlanVersion inspectionPlanVersion, InspectionPlanVersionAttribute attribute)
        {
            _logger.Info(nameof(SetAttribute));
            try
            {
                InspectionPlanVersion ipv = null;
                _databaseContextProxy.ExecuteDbOperation(context =>
                {
                    ipv = context.InspectionPlanVersions.Include(i => i.Attributes).First(i => i.Id == inspectionPlanVersion.Id);
                    InspectionPlanVersionAttribute a = ipv.Attributes.FirstOrDefault(e => e.Key == attribute.Key);
                    if (a == null)
                    {
                        ipv.Attributes ??= new List<InspectionPlanVersionAttribute>();
                        ipv.Attributes.Add(attribute);
                    }
                    else
                    {
                        a.Value = attribute.Value;
                    }

                    context.SaveChanges();
                });
                // The event carries the entity loaded inside the operation, not the argument
                // passed in.
                _eventAggregator.PublishEvent(new InspectionPlanVersionUpdatedEvent(ipv));
            }
            catch (Exception e)
            {
                _logger.Error(nameof(SetAttribute), e);
            }
        }

        /// <summary>
        /// The comparer is created on first use and shared by all instances, including the sort in
        /// Get(project).
        /// </summary>
        private static VersionComparer _comparer;
        public static VersionComparer Comparer => _comparer ??= new VersionComparer();
    }
}
