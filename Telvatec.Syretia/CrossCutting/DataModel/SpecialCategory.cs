using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using Telvatec.Syretia.CrossCutting.Common;
using Newtonsoft.Json;

namespace Telvatec.Syretia.CrossCutting.DataModel
{
    /// <summary>
    /// Special category of a characteristic (common, special, theoretical dimension, ...). Each
    /// category draws its stamps with one stamp template.
    /// </summary>
    [Table("SpecialCategories")]
    public class SpecialCategory : ILocalizable<LocalizedSpecialCategory>, IEquatable<SpecialCategory>
    {
        /// <summary>
        /// ID
        /// </summary>
        [DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity)]
        public Guid Id { get; set; }

        /// <summary>
        /// Friendly name of the category
        /// </summary>
        [Required]
        public string FriendlyName { get; set; }

        /// <summary>
        /// ICP ids mapped to this category, as comma separated integers
        /// </summary>
        public string MappedIcpIds { get; set; }

        /// <summary>
        /// Friendly name of the parent category
        /// </summary>
        public string ParentCategory { get; set; }

        /// <summary>
        /// Priority of the category
        /// </summary>
        public int Priority { get; set; }

        /// <summary>
        /// User id
        /// </summary>
        public int UserId { get; set; }

        /// <summary>
        /// ID of stamp template
        /// </summary>
        public Guid StampTemplateId { get; set; }

        /// <summary>
        /// Stamp template of the category
        /// </summary>
        [JsonIgnore]
        public StampTemplate StampTemplate { get; set; }

        /// <summary>
        /// Characteristics of this category
        /// </summary>
        [JsonIgnore]
        public ICollection<Characteristic> Characteristics { get; set; }

        [JsonIgnore]
        public Guid ProjectId { get; set; }

        [JsonIgnore]
        public Project Project { get; set; }

        public ICollection<LocalizedSpecialCategory> LocalizedProperties { get; set; }

        /// <summary>
        /// Compares the stored values. Characteristics, StampTemplate and Project are not compared,
        /// only their ids. LocalizedProperties are compared through EqualsLocalizable.
        /// </summary>
        public bool Equals(SpecialCategory other)
        {
            if (other == null)
                return false;

            return
                Equals(Id, other.Id) &&
                FriendlyName == other.FriendlyName &&
                MappedIcpIds == other.MappedIcpIds &&
                ParentCategory == other.ParentCategory &&
                Priority == other.Priority &&
                UserId == other.UserId &&
                StampTemplateId == other.StampTemplateId &&
                ProjectId == other.ProjectId &&
                LocalizedProperties.EqualsLocalizable(other.LocalizedProperties);
        }

        /// <summary>
        /// LocalizedProperties must not be null here. Each localized entry is copied, while
        /// Characteristics, StampTemplate and Project stay shared.
        /// </summary>
        public SpecialCategory ShallowCopy() =>
            new SpecialCategory
            {
                Id = Id,
                FriendlyName = FriendlyName,
                MappedIcpIds = MappedIcpIds,
                ParentCategory = ParentCategory,
                Priority = Priority,
                UserId = UserId,
                StampTemplateId = StampTemplateId,
                StampTemplate = StampTemplate,
                Characteristics = Characteristics,
                ProjectId = ProjectId,
                Project = Project,
                LocalizedProperties = new List<LocalizedSpecialCategory>(LocalizedProperties.Select(localizedSpecialCategory => localizedSpecialCategory.ShallowCopy()))
            };
    }
}
