/*
 * Holds a project's tag for characteristics, with localized texts, a priority and a color kept as
 * a string. The Color property parses and writes ColorString, Equals compares the persisted
 * values, and ShallowCopy duplicates the tag while giving it its own localized entries.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Windows.Media;
using Telvatec.Syretia.CrossCutting.Common;
using Newtonsoft.Json;

namespace Telvatec.Syretia.CrossCutting.DataModel
{
    [Table("CharacteristicTags")]
    public class CharacteristicTag : ILocalizable<LocalizedCharacteristicTag>, IEquatable<CharacteristicTag>
    {
        #region Eigenschaften
        /// <summary>
        /// TagID
        /// </summary>
        [DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity)]
        public Guid Id { get; set; }

        public int Priority { get; set; }

        /// <summary>
        /// Tag friendly name (Name angepasst an Oracle Wort für objektspezifisches Objekt)
        /// </summary>
        [Required]
        public string FriendlyName { get; set; }

        /// <summary>
        /// Color of tag
        /// </summary>
        [NotMapped]
        public Color? Color
        {
            // A null ColorString gives null; otherwise the WPF ColorConverter parses it, so the
            // default "#FF000000" reads as opaque black.
            get => ColorString == null ? (Color?)null : (Color)ColorConverter.ConvertFromString(ColorString);
            // Color has no field of its own; setting null clears ColorString, and any other value
            // stores its ToString text.
            set => ColorString = value?.ToString();
        }

        /// <summary>
        /// The color string
        /// </summary>
        [JsonIgnore]
        public string ColorString { get; set; } = "#FF000000";

        /// <summary>
        /// CharacteristicTags
        /// </summary>
        [JsonIgnore]
        public ICollection<TaggedCharacteristic> TaggedCharacteristics { get; set; }

        public string MappedIcpIds { get; set; }

        [JsonIgnore]
        public Guid ProjectId { get; set; }

        [JsonIgnore]
        public Project Project { get; set; }

        #endregion

        public bool Equals(CharacteristicTag other)
        {
            if (other == null)
                return false;

            // The TaggedCharacteristics and Project navigation properties are left out; localized
            // entries are compared with EqualsLocalizable.
            return
                Equals(Id, other.Id) &&
                Priority == other.Priority &&
                FriendlyName == other.FriendlyName && 
                ColorString == other.ColorString &&
                MappedIcpIds == other.MappedIcpIds &&
                ProjectId == other.ProjectId &&
                LocalizedProperties.EqualsLocalizable(other.LocalizedProperties);
        }

        public ICollection<LocalizedCharacteristicTag> LocalizedProperties { get; set; }

        /// <summary>
        /// Collections and Project are shared with the original, but localized entries are copied
        /// into a new list; LocalizedProperties must not be null, since Select throws on a null
        /// source. Color is set after ColorString, so the copy stores the Color.ToString form, e.g.
        /// "Red" becomes "#FFFF0000".
        /// </summary>
        public CharacteristicTag ShallowCopy() =>
            new CharacteristicTag
            {
                Id = Id,
                Priority = Priority,
                FriendlyName = FriendlyName,
                ColorString = ColorString,
                Color = Color,
                TaggedCharacteristics = TaggedCharacteristics,
                MappedIcpIds = MappedIcpIds,
                ProjectId = ProjectId,
                Project = Project,
                LocalizedProperties = new List<LocalizedCharacteristicTag>(LocalizedProperties.Select(localizedCharacteristicTag => localizedCharacteristicTag.ShallowCopy()).ToList())
            };
    }
}
