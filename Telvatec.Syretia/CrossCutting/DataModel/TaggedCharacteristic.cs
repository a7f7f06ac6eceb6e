using System;
using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json;

namespace Telvatec.Syretia.CrossCutting.DataModel
{
    /// <summary>
    /// Link between a characteristic and one of its tags. The key is the pair of both ids.
    /// </summary>
    [Table("CharacteristicTagCharacteristics")]
    public class TaggedCharacteristic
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
        /// ID of characteristic tag
        /// </summary>
        public Guid CharacteristicTagId { get; set; }

        /// <summary>
        /// Characteristic tag
        /// </summary>
        [JsonIgnore]
        public CharacteristicTag CharacteristicTag { get; set; }
    }
}
