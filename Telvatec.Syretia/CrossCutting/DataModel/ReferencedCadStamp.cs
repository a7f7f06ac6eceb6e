using System;
using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json;

namespace Telvatec.Syretia.CrossCutting.DataModel
{
    /// <summary>
    /// Placement of a stamp in one CAD document version, identified by the CAD handle.
    /// </summary>
    [Table("ReferencedCadStamps")]
    public class ReferencedCadStamp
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
        /// ID of stamp
        /// </summary>
        public Guid StampId { get; set; }

        /// <summary>
        /// Stamp of a characteristic
        /// </summary>
        public Stamp Stamp { get; set; }


        /// <summary>
        /// Shallow copy of object
        /// </summary>
        /// <returns>A shallow copy of current object</returns>
        public ReferencedCadStamp ShallowCopy() => MemberwiseClone() as ReferencedCadStamp;
    }
}
