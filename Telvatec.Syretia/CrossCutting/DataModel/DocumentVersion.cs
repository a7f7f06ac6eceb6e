using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json;

namespace Telvatec.Syretia.CrossCutting.DataModel
{
    /// <summary>
    /// One stored file of a drawing within an inspection plan version, together with its binaries
    /// and the CAD objects placed on it.
    /// </summary>
    [Table("DocumentVersions")]
    public class DocumentVersion
    {
        /// <summary>
        /// Document version ID
        /// </summary>
        [DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity)]
        public Guid Id { get; set; }
        
        /// <summary>
        /// Original file name
        /// </summary>
        public string OriginalFileName { get; set; }

        /// <summary>
        /// Original file hash
        /// </summary>
        public string OriginalHash { get; set; }

        /// <summary>
        /// Internal file name
        /// </summary>
        public string InternalFileName { get; set; }

        /// <summary>
        /// File version (not Document version)
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// File title
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Document description
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// List of additional properties
        /// </summary>
        public string CustomProperties { get; set; }

        /// <summary>
        /// Drawing index. Not stored in the project.
        /// </summary>
        [NotMapped]
        public string Index { get; set; }

        /// <summary>
        /// Drawing revision. Not stored in the project.
        /// </summary>
        [NotMapped]
        public string Revision { get; set; }

        /// <summary>
        /// Document this version belongs to
        /// </summary>
        [JsonIgnore]
        public Document Document { get; set; }

        /// <summary>
        /// Binaries of this document version
        /// </summary>
        [InverseProperty("DocumentVersion")]
        public ICollection<DocumentBinary> DocumentBinaries { get; set; }

        /// <summary>
        /// ID of inspection plan version
        /// </summary>
        public Guid InspectionPlanVersionId { get; set; }

        /// <summary>
        /// Inspection plan version
        /// </summary>
        [JsonIgnore]
        public InspectionPlanVersion InspectionPlanVersion { get; set; }

        /// <summary>
        /// Link list of CAD characteristics in multiple files
        /// </summary>
        public ICollection<ReferencedCadCharacteristic> ReferencedCadCharacteristics { get; set; }

        /// <summary>
        /// CAD stamps in multiple CAD documents
        /// </summary>
        public ICollection<ReferencedCadStamp> ReferencedCadStamps { get; set; }

        /// <summary>
        /// CAD Stamp templates
        /// </summary>
        public ICollection<ReferencedCadStampTemplate> ReferencedCadStampTemplates { get; set; }

        /// <summary>
        /// CAD tables
        /// </summary>
        public ICollection<ReferencedCadTable> ReferencedCadTables { get; set; }

        /// <summary>
        /// List of document annotations of this document version
        /// </summary>
        public ICollection<DocumentAnnotation> Annotations { get; set; }
    }
}
