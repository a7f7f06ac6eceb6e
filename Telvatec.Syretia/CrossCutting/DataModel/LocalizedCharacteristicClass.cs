using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json;

namespace Telvatec.Syretia.CrossCutting.DataModel
{
    /// <summary>
    /// Name and description of a characteristic class in one language.
    /// </summary>
    [Table("LocalizedCharacteristicClasses")]
    public class LocalizedCharacteristicClass : ILocalized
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
        /// Localized name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Localized description
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// ID of characteristic class
        /// </summary>
        [JsonIgnore]
        public Guid CharacteristicClassId { get; set; }

        /// <summary>
        /// Characteristic class
        /// </summary>
        [JsonIgnore]
        public CharacteristicClass CharacteristicClass { get; set; }
    }
}
