using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json;

namespace Telvatec.Syretia.CrossCutting.DataModel
{
    /// <summary>
    /// Name and description of a stamp template in one language.
    /// </summary>
    [Table("LocalizedStampTemplates")]
    public class LocalizedStampTemplate : ILocalized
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
        /// ID of stamp template
        /// </summary>
        [JsonIgnore]
        public Guid StampTemplateId { get; set; }

        /// <summary>
        /// Stamp template
        /// </summary>
        [JsonIgnore]
        public StampTemplate StampTemplate { get; set; }

        /// <summary>
        /// Shallow copy of object
        /// </summary>
        /// <returns>A shallow copy of current object</returns>
        public LocalizedStampTemplate ShallowCopy() => MemberwiseClone() as LocalizedStampTemplate;
    }
}
