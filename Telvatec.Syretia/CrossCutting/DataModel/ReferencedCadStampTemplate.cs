using System;
using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json;

namespace Telvatec.Syretia.CrossCutting.DataModel
{
    /// <summary>
    /// Placement of a stamp template in one CAD document version, identified by the CAD handle.
    /// </summary>
    [Table("ReferencedCadStampTemplates")]
    public class ReferencedCadStampTemplate
    {
        /// <summary>
        /// ID
        /// </summary>
        [DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity)]
        public Guid Id { get; set; }

        /// <summary>
        /// ID of document version
        /// </summary>
        public Guid VersionId { get; set; }

        /// <summary>
        /// Document version
        /// </summary>
        public DocumentVersion Version { get; set; }


        /// <summary>
        /// Handle in CAD document
        /// </summary>
        public string Handle { get; set; }


        /// <summary>
        /// ID of StampTemplate
        /// </summary>
        public Guid StampTemplateId { get; set; }

        /// <summary>
        /// StampTemplate of a characteristic
        /// </summary>
        public StampTemplate StampTemplate { get; set; }
    }
}
