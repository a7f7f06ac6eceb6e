using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using Telvatec.Syretia.CrossCutting.Common;
using Newtonsoft.Json;

namespace Telvatec.Syretia.CrossCutting.DataModel
{
    /// <summary>
    /// Numbered marker drawn for a characteristic on a document. The Characteristic back-reference
    /// is excluded from JSON.
    /// </summary>
    [Table("Stamps")]
    public class Stamp
    {
        /// <summary>
        /// ID
        /// </summary>
        [DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity)]
        public Guid Id { get; set; }

        /// <summary>
        /// ID of item in the same document version that this instance is a copy or variation of
        /// </summary>
        public Guid? CompareSourceId { get; set; }

        /// <summary>
        /// Test of a stamp
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Coordinnate of a stamp
        /// </summary>
        public string DrawingCoordinate { get; set; }

        /// <summary>
        /// List of additional properties
        /// </summary>
        public string CustomProperties { get; set; }

        /// <summary>
        /// ID of characteristic
        /// </summary>
        public Guid CharacteristicId { get; set; }

        /// <summary>
        /// Characteristic of stamp
        /// </summary>
        [JsonIgnore]
        public Characteristic Characteristic { get; set; }

        /// <summary>
        /// ID of stampt template
        /// </summary>
        public Guid StampTemplateId { get; set; }

        /// <summary>
        /// Template of stamp
        /// </summary>
        public StampTemplate StampTemplate { get; set; }


        /// <summary>
        /// List of CAD stamps to display a stamp in multiple documents
        /// </summary>
        public ICollection<ReferencedCadStamp> ReferencedCadStamps { get; set; }

        /// <summary>
        /// Gets the valid or default compare source identifier.
        /// </summary>
        /// <returns></returns>
        public Guid? GetValidOrDefaultCompareSourceId()
        {
            // A null or empty CompareSourceId falls back to the stamp's own Id, the same rule
            // Characteristic uses.
            return CompareSourceId.IsNullOrEmptyGuid() ? Id : CompareSourceId;
        }


        /// <summary>
        /// Shallow copy of object
        /// </summary>
        /// <returns>A shallow copy of current object</returns>
        public Stamp ShallowCopy() => MemberwiseClone() as Stamp;
    }
}
