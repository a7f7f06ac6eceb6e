using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json;

namespace Telvatec.Syretia.CrossCutting.DataModel
{
    /// <summary>
    /// Label and comment of a characteristic in one language.
    /// </summary>
    [Table("LocalizedCharacteristics")]
    public class LocalizedCharacteristic : ILocalized
    {
        /// <summary>
        /// ID
        /// </summary>
        [DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity)]
        public Guid Id { get; set; }

        /// <summary>
        /// Two-letter language code
        /// </summary>
        [Required]
        public string LanguageCode { get; set; }

        /// <summary>
        /// Localized label
        /// </summary>
        public string Label { get; set; }

        /// <summary>
        /// Localized comment
        /// </summary>
        public string Comment { get; set; }

        /// <summary>
        /// ID of characteristic
        /// </summary>
        public Guid CharacteristicId { get; set; }

        /// <summary>
        /// Characteristic
        /// </summary>
        [JsonIgnore]
        public Characteristic Characteristic { get; set; }
    }
}
