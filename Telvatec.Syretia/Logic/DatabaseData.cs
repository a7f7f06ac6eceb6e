/*
 * Holds one in-memory collection for each kind of stored entity and answers project-scoped lookups
 * against them. CreateEmpty or Create must run first, or every collection must be assigned from
 * outside. Otherwise the collections are null and the query methods throw. The Query methods
 * filter a collection by ProjectId. InitializeProject copies those filtered results into the
 * navigation collections of one project, so the project object carries its related items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telvatec.Syretia.CrossCutting.DataModel;

namespace Telvatec.Syretia.Logic
{
    public class DatabaseData : IDatabaseData
    {
        public ICollection<Project> Projects { get; set; }
        public ICollection<InspectionPlanVersion> InspectionPlanVersions { get; set; }
        public ICollection<DocumentVersion> DocumentVersions { get; set; }
        public ICollection<DocumentBinary> DocumentBinaries { get; set; }
        public ICollection<Characteristic> Characteristics { get; set; }
        public ICollection<Document> Documents { get; set; }
        public ICollection<CharacteristicTag> CharacteristicTags { get; set; }
        public ICollection<CharacteristicClass> CharacteristicClasses { get; set; }
        public ICollection<SpecialCategory> SpecialCategories { get; set; }
        public ICollection<StampTemplate> StampTemplates { get; set; }
        public ICollection<Stamp> Stamps { get; set; }
        public ICollection<CadTable> CadTables { get; set; }
        public ICollection<CadTableInspectionPlanVersion> CadTableInspectionPlanVersions { get; set; }
        public ICollection<CharacteristicInspectionPlanVersion> CharacteristicInspectionPlanVersions { get; set; }
        public ICollection<TaggedCharacteristic> TaggedCharacteristics { get; set; }
        public ICollection<ReferencedCadCharacteristic> ReferencedCadCharacteristics { get; set; }
        public ICollection<ReferencedCadStamp> ReferencedCadStamps { get; set; }
        public ICollection<ReferencedCadTable> ReferencedCadTables { get; set; }
        public ICollection<ReferencedCadStampTemplate> ReferencedCadStampTemplates { get; set; }
        public ICollection<LocalizedCharacteristic> LocalizedCharacteristic { get; set; }
        public ICollection<LocalizedCharacteristicClass> LocalizedCharacteristicClasses { get; set; }
        public ICollection<LocalizedSpecialCategory> LocalizedSpecialCategories { get; set; }
        public ICollection<LocalizedCharacteristicTag> LocalizedCharacteristicTags { get; set; }
        public ICollection<LocalizedStampTemplate> LocalizedStampTemplates { get; set; }
        public bool IsValid { get; set; }
        public bool IsModified { get; set; }

        /// <summary>
        /// Each collection is replaced with a new empty List, so any earlier contents are dropped.
        /// IsValid and IsModified are not changed here.
        /// </summary>
        public void CreateEmpty()
        {
            Projects = new List<Project>();
            InspectionPlanVersions = new List<InspectionPlanVersion>();
            DocumentVersions = new List<DocumentVersion>();
            DocumentBinaries = new List<DocumentBinary>();
            Characteristics = new List<Characteristic>();
            Documents = new List<Document>();
            CharacteristicTags = new List<CharacteristicTag>();
            CharacteristicClasses = new List<CharacteristicClass>();
            SpecialCategories = new List<SpecialCategory>();
            StampTemplates = new List<StampTemplate>();
            Stamps = new List<Stamp>();
            CadTables = new List<CadTable>();
            CadTableInspectionPlanVersions = new List<CadTableInspectionPlanVersion>();
            CharacteristicInspectionPlanVersions = new List<CharacteristicInspectionPlanVersion>();
            TaggedCharacteristics = new List<TaggedCharacteristic>();
            ReferencedCadCharacteristics = new List<ReferencedCadCharacteristic>();
            ReferencedCadStamps = new List<ReferencedCadStamp>();
            ReferencedCadTables = new List<ReferencedCadTable>();
            ReferencedCadStampTemplates = new List<ReferencedCadStampTemplate>();
            LocalizedCharacteristic = new List<LocalizedCharacteristic>();
            LocalizedCharacteristicClasses = new List<LocalizedCharacteristicClass>();
            LocalizedSpecialCategories = new List<LocalizedSpecialCategory>();
            LocalizedCharacteristicTags = new List<LocalizedCharacteristicTag>();
            LocalizedStampTemplates = new List<LocalizedStampTemplate>();
        }

        public void Create(ProjectDescriptor projectDescriptor)
        {
            // Resetting first makes sure that Projects is non-null before the Add below, and that
            // only the new project is present afterwards.
            CreateEmpty();

            // The project gets a fresh Guid, so calling Create twice yields two different ids. A
            // null projectDescriptor throws a NullReferenceException when Title is read.
            var newProject = new Project
            {
                Id = Guid.NewGuid(),
                Title = projectDescriptor.Title,
                Description = projectDescriptor.Description
            };

            Projects.Add(newProject);
        }

        public Project QueryProject()
        {
            // Returns the first project in the collection's enumeration order, or null when the
            // collection is empty. After Create, this is the single project added there.
            return Projects.FirstOrDefault();
        }

        public Project QueryProject(Guid projectId)
        {
            // Returns null when no project has the id. SingleOrDefault throws
            // InvalidOperationException if two projects share the same id.
            return Projects.SingleOrDefault(project => project.Id == projectId);
        }

        public IEnumerable<CharacteristicClass> QueryCharacteristicClasses(Guid projectId)
        {
            // Where is deferred, so the filter runs each time the result is enumerated. Items
            // added to CharacteristicClasses later still appear in an enumeration that happens
            // afterwards.
            return CharacteristicClasses.Where(cc => cc.ProjectId == projectId);
        }

        public IEnumerable<CharacteristicTag> QueryCharacteristicTags(Guid projectId)
        {
            return CharacteristicTags.Where(ct => ct.ProjectId == projectId);
        }

        public IEnumerable<SpecialCategory> QuerySpecialCategories(Guid projectId)
        {
            return SpecialCategories.Where(sc => sc.ProjectId == projectId);
        }

        public IEnumerable<StampTemplate> QueryStampTemplates(Guid projectId)
        {
            return StampTemplates.Where(st => st.ProjectId == projectId);
        }

        public IEnumerable<InspectionPlanVersion> QueryInspectionPlanVersions(Guid projectId)
        {
            return InspectionPlanVersions.Where(ipv => ipv.ProjectId == projectId);
        }
        
        /// <summary>
        /// With no argument, this falls back to the first project. It returns false only when that
        /// lookup yields null, and in that case no collection is touched.
        /// </summary>
        public bool InitializeProject(Project project = null)
        {
            project = project ?? QueryProject();
            var success = project != null;

            if (project != null)
            {
                // ToList fixes a snapshot into a new list, so later changes to
                // CharacteristicClasses do not reach the project. For example, with three classes
                // of which two carry project.Id, the project receives a list of two.
                project.CharacteristicClasses = QueryCharacteristicClasses(project.Id).ToList();

                project.CharacteristicTags = QueryCharacteristicTags(project.Id).ToList();

                project.SpecialCategories = QuerySpecialCategories(project.Id).ToList();

                project.StampTemplates = QueryStampTemplates(project.Id).ToList();

                // The other four assignments follow the same pattern. Each one overwrites whatever
                // the project held before, so calling this method again refreshes the project from
                // the current collections.
                project.InspectionPlanVersions = QueryInspectionPlanVersions(project.Id).ToList();
            }
            return success;
        }
    }
}
