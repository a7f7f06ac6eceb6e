using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json;

namespace Telvatec.Syretia.CrossCutting.DataModel
{
    /// <summary>
    /// Name and description of a characteristic tag in one language.
    /// </summary>
    [Table("LocalizedCharacteristicTags")]
    public class LocalizedCharacteristicTag : ILocalized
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
        /// ID of characteristic tag
        /// </summary>
        [JsonIgnore]
        public Guid CharacteristicTagId { get; set; }

        /// <summary>
        /// Characteristic tag
        /// </summary>
        [JsonIgnore]
        public CharacteristicTag CharacteristicTag { get; set; }

        /// <summary>
        /// Shallow copy of object
        /// </summary>
        /// <returns>A shallow copy of current object</returns>
        public LocalizedCharacteristicTag ShallowCopy() => MemberwiseClone() as LocalizedCharacteristicTag;
    }
}
