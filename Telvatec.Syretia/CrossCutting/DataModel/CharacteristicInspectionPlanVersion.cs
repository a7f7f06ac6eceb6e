using System;
using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json;

namespace Telvatec.Syretia.CrossCutting.DataModel
{
    /// <summary>
    /// Membership of a characteristic in an inspection plan version. The key is the pair of both ids.
    /// </summary>
    [Table("CharacteristicInspectionPlanVersions")]
    public class CharacteristicInspectionPlanVersion
    {
        /// <summary>
        /// ID of characteristic
        /// </summary>
        public Guid CharacteristicId { get; set; }

        /// <summary>
        /// Characteristic
        /// </summary>
        [JsonIgnore]
        public Characteristic Characteristic { get; set; }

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
