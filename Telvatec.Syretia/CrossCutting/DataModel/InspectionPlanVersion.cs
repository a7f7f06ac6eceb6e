using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace Telvatec.Syretia.CrossCutting.DataModel
{
    /// <summary>
    /// Version of an inspection plan. The order of its DocumentVersions defines the document part
    /// of the characteristic export sort key.
    /// </summary>
    [Table("InspectionPlanVersions")]
    public class InspectionPlanVersion
    {
        /// <summary>
        /// SMV-ID
        /// </summary>
        [DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity)]
        public Guid Id { get; set; }

        /// <summary>
        /// Title of the inspection plan
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Version of the inspection plan
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Description of the version
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// List of additional properties
        /// </summary>
        public string CustomProperties { get; set; }

        /// <summary>
        /// Charakteristik-ICP-Assoziation: Charakteristik-ID <-> ICP-ID
        /// </summary>
        public ICollection<CharacteristicInspectionPlanVersion> CharacteristicInspectionPlanVersions { get; set; }

        /// <summary>
        /// Gets or sets the referenced cad table ICP.entries.
        /// </summary>
        /// <value>
        /// The referenced cad table ICP.entries.
        /// </value>
        public ICollection<CadTableInspectionPlanVersion> CadTableInspectionPlanVersions { get; set; }

        /// <summary>
        /// Document versions of inspection plans
        /// </summary>
        public ICollection<DocumentVersion> DocumentVersions { get; set; }

        /// <summary>
        /// Plan-level attributes. Project is not mapped and has to be set by the caller.
        /// </summary>
        public ICollection<InspectionPlanVersionAttribute> Attributes { get; set; }

        /// <summary>
        /// Project ID
        /// </summary>
        public Guid ProjectId { get; set; }

        /// <summary>
        /// Project
        /// </summary>
        [NotMapped]
        public Project Project { get; set; }
    }
}
