using System;
using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json;

namespace Telvatec.Syretia.CrossCutting.DataModel
{
    /// <summary>
    /// Placement of a characteristic in one CAD document version. The first one found is what the
    /// characteristic uses to find its parent document.
    /// </summary>
    [Table("ReferencedCadCharacteristics")]
    public class ReferencedCadCharacteristic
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
        [JsonIgnore]
        public DocumentVersion Version { get; set; }


        /// <summary>
        /// Handle in CAD document
        /// </summary>
        public string Handle { get; set; }


        /// <summary>
        /// ID of characteristic
        /// </summary>
        public Guid CharacteristicId { get; set; }

        /// <summary>
        /// Characteristic
        /// </summary>
        public Characteristic Characteristic { get; set; }

        /// <summary>
        /// Whether the characteristic is deleted
        /// </summary>
        public bool Deleted { get; set; }


        /// <summary>
        /// Shallow copy of object
        /// </summary>
        /// <returns>A shallow copy of current object</returns>
        public ReferencedCadCharacteristic ShallowCopy() => MemberwiseClone() as ReferencedCadCharacteristic;
    }
}
