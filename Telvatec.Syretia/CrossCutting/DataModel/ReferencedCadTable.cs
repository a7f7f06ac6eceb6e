using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Telvatec.Syretia.CrossCutting.DataModel
{
    /// <summary>
    /// Placement of a CAD table in one CAD document version, identified by the CAD handle.
    /// </summary>
    [Table("ReferencedCadTables")]
    public class ReferencedCadTable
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
        /// Handle the table received first in the CAD document
        /// </summary>
        public string OriginalHandle { get; set; }


        /// <summary>
        /// ID of CAD table
        /// </summary>
        public Guid CadTableId { get; set; }

        /// <summary>
        /// CAD table
        /// </summary>
        public CadTable CadTable { get; set; }
    }
}
