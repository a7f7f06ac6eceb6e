using Telvatec.Syretia.CrossCutting.DataModel;
using System;
using System.Collections.Generic;

namespace Telvatec.Syretia.Logic
{
    /// <summary>
    /// In-memory view of all project database tables, one collection per entity, plus validity and
    /// modification flags.
    /// </summary>
    public interface IDatabaseData
    {
        /// <summary>
        /// Creates the local data.
        /// </summary>
        void CreateEmpty();

        /// <summary>
        /// Initializes from the specified project.
        /// </summary>
        /// <param name="projectDescriptor">The project descriptor.</param>
        void Create(ProjectDescriptor projectDescriptor);

        /// <summary>
        /// Gets or sets the projects.
        /// </summary>
        /// <value>The projects.</value>
        ICollection<Project> Projects { get; set; }

        /// <summary>
        /// Gets or sets the inspection plan versions.
        /// </summary>
        /// <value>The inspection plan versions.</value>
        ICollection<InspectionPlanVersion> InspectionPlanVersions { get; set; }

        /// <summary>
        /// Gets or sets the document versions.
        /// </summary>
        /// <value>The document versions.</value>
        ICollection<DocumentVersion> DocumentVersions { get; set; }

        /// <summary>
        /// Gets or sets the document binaries.
        /// </summary>
        /// <value>The document binaries.</value>
        ICollection<DocumentBinary> DocumentBinaries { get; set; }

        /// <summary>
        /// Gets or sets the characteristics.
        /// </summary>
        /// <value>The characteristics.</value>
        ICollection<Characteristic> Characteristics { get; set; }

        /// <summary>
        /// Gets or sets the documents.
        /// </summary>
        /// <value>The documents.</value>
        ICollection<Document> Documents { get; set; }

        /// <summary>
        /// Gets or sets the characteristic tags.
        /// </summary>
        /// <value>The characteristic tags.</value>
        ICollection<CharacteristicTag> CharacteristicTags { get; set; }

        /// <summary>
        /// Gets or sets the characteristic classes.
        /// </summary>
        /// <value>The characteristic classes.</value>
        ICollection<CharacteristicClass> CharacteristicClasses { get; set; }

        /// <summary>
        /// Gets or sets the special categories.
        /// </summary>
        /// <value>The special categories.</value>
        ICollection<SpecialCategory> SpecialCategories { get; set; }

        /// <summary>
        /// Gets or sets the stamp templates.
        /// </summary>
        /// <value>The templates.</value>
        ICollection<StampTemplate> StampTemplates { get; set; }

        /// <summary>
        /// Gets or sets the stamps.
        /// </summary>
        /// <value>The Stamps.</value>
        ICollection<Stamp> Stamps { get; set; }

        /// <summary>
        /// Gets or sets the cad Tables.
        /// </summary>
        /// <value>The Tables.</value>
        ICollection<CadTable> CadTables { get; set; }

        /// <summary>
        /// Gets or sets the CadTableInspectionPlanVersions
        /// </summary>
        ICollection<CadTableInspectionPlanVersion> CadTableInspectionPlanVersions { get; set; }

        /// <summary>
        /// Gets or sets the CharacteristicInspectionPlanVersions
        /// </summary>
        ICollection<CharacteristicInspectionPlanVersion> CharacteristicInspectionPlanVersions { get; set; }

        /// <summary>
        /// Gets or sets the TaggedCharacteristics
        /// </summary>
        ICollection<TaggedCharacteristic> TaggedCharacteristics { get; set; }

        /// <summary>
        /// Gets or sets the ReferencedCadCharacteristic
        /// </summary>
        ICollection<ReferencedCadCharacteristic> ReferencedCadCharacteristics { get; set; }

        /// <summary>
        /// Gets or sets the ReferencedCadStamp
        /// </summary>
        ICollection<ReferencedCadStamp> ReferencedCadStamps { get; set; }

        /// <summary>
        /// Gets or sets the ReferencedCadTable
        /// </summary>
        /// <value>The Tables.</value>
        ICollection<ReferencedCadTable> ReferencedCadTables { get; set; }

        /// <summary>
        /// Gets or sets the ReferencedCadStampTemplate
        /// </summary>
        /// <value>The templates.</value>
        ICollection<ReferencedCadStampTemplate> ReferencedCadStampTemplates { get; set; }

        /// <summary>
        /// Gets or sets the localized characteristics.
        /// </summary>
        /// <value>The characteristics.</value>
        ICollection<LocalizedCharacteristic> LocalizedCharacteristic { get; set; }

        /// <summary>
        /// Gets or sets the localized characteristic class.
        /// </summary>
        /// <value>The characteristic classes.</value>
        ICollection<LocalizedCharacteristicClass> LocalizedCharacteristicClasses { get; set; }

        /// <summary>
        /// Gets or sets the localized special category.
        /// </summary>
        /// <value>The special categories.</value>
        ICollection<LocalizedSpecialCategory> LocalizedSpecialCategories { get; set; }

        /// <summary>
        /// Gets or sets the localized characteristic tag.
        /// </summary>
        /// <value>The characteristic tags.</value>
        ICollection<LocalizedCharacteristicTag> LocalizedCharacteristicTags { get; set; }

        /// <summary>
        /// Gets or sets the localized stamp templates.
        /// </summary>
        /// <value>The templates.</value>
        ICollection<LocalizedStampTemplate> LocalizedStampTemplates { get; set; }

        /// <summary>
        /// Verifies if the database context is new or not.
        /// </summary>
        bool IsValid { get; set; }

        /// <summary>
        /// Gets or sets whether the data has been modified.
        /// </summary>
        bool IsModified { get; set; }

        /// <summary>
        /// Returns the project held in the data.
        /// </summary>
        Project QueryProject();

        /// <summary>
        /// Returns the project with the given id.
        /// </summary>
        Project QueryProject(Guid projectId);

        /// <summary>
        /// Characteristic classes of the given project.
        /// </summary>
        IEnumerable<CharacteristicClass> QueryCharacteristicClasses(Guid projectId);

        /// <summary>
        /// Tags of the given project.
        /// </summary>
        IEnumerable<CharacteristicTag> QueryCharacteristicTags(Guid projectId);

        /// <summary>
        /// Special categories of the given project.
        /// </summary>
        IEnumerable<SpecialCategory> QuerySpecialCategories(Guid projectId);

        /// <summary>
        /// Stamp templates of the given project.
        /// </summary>
        IEnumerable<StampTemplate> QueryStampTemplates(Guid projectId);

        /// <summary>
        /// Inspection plan versions of the given project.
        /// </summary>
        IEnumerable<InspectionPlanVersion> QueryInspectionPlanVersions(Guid projectId);

        /// <summary>
        /// Initializes the data for the project; the return value reports success.
        /// </summary>
        bool InitializeProject(Project project = null);
    }
}
