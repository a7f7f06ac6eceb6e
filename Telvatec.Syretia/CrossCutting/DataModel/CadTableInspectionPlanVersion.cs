using System;
using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json;

namespace Telvatec.Syretia.CrossCutting.DataModel
{
    /// <summary>
    /// Membership of a CAD table in an inspection plan version. The key is the pair of both ids.
    /// </summary>
    [Table("CadTableInspectionPlanVersions")]
    public class CadTableInspectionPlanVersion
    {
        /// <summary>
        /// ID of CAD table
        /// </summary>
        public Guid CadTableId { get; set; }

        /// <summary>
        /// CAD table
        /// </summary>
        [JsonIgnore]
        public CadTable CadTable { get; set; }

        /// <summary>
        /// ID of inspection plan version
        /// </summary>
        public Guid InspectionPlanVersionId { get; set; }

        /// <summary>
        /// Inspection plan version
        /// </summary>
        [JsonIgnore]
        public InspectionPlanVersion InspectionPlanVersion { get; set; }
    }
}
