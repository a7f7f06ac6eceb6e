using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json;

namespace Telvatec.Syretia.CrossCutting.DataModel
{
    /// <summary>
    /// Name and description of a special category in one language.
    /// </summary>
    [Table("LocalizedSpecialCategories")]
    public class LocalizedSpecialCategory : ILocalized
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
        /// ID of special category
        /// </summary>
        [JsonIgnore]
        public Guid SpecialCategoryId { get; set; }

        /// <summary>
        /// Special category
        /// </summary>
        [JsonIgnore]
        public SpecialCategory SpecialCategory { get; set; }

        /// <summary>
        /// Shallow copy of object
        /// </summary>
        /// <returns>A shallow copy of current object</returns>
        public LocalizedSpecialCategory ShallowCopy() => MemberwiseClone() as LocalizedSpecialCategory;
    }
}
