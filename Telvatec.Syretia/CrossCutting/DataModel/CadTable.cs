using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json;

namespace Telvatec.Syretia.CrossCutting.DataModel
{
    /// <summary>
    /// Table drawn into CAD documents. Its content is stored as JSON.
    /// </summary>
    [Table("CadTables")]
    public class CadTable
    {
        /// <summary>
        /// ID
        /// </summary>
        [DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity)]
        public Guid Id { get; set; }

        /// <summary>
        /// Title of the table
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Content of the table as JSON
        /// </summary>
        public string JsonTable { get; set; }

        /// <summary>
        /// Gibt an, ob die Tabelle als gelöscht markiert ist.
        /// </summary>
        public bool Deleted { get; set; }

        /// <summary>
        /// ID of the table this one was copied from
        /// </summary>
        public Guid? SourceId { get; set; }

        /// <summary>
        /// The source table
        /// </summary>
        public CadTable Source { get; set; }

        /// <summary>
        /// Inspection plan versions holding this table
        /// </summary>
        [JsonIgnore]
        public ICollection<CadTableInspectionPlanVersion> CadTableInspectionPlanVersions { get; set; }

        /// <summary>
        /// List of CAD tables to display a table in multiple documents
        /// </summary>
        [JsonIgnore]
        public ICollection<ReferencedCadTable> ReferencedCadTables { get; set; }
    }
}
