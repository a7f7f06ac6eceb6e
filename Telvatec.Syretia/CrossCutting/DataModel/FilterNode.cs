using System;
using System.Collections.Generic;
using System.Linq;

namespace Telvatec.Syretia.CrossCutting.DataModel
{
    /// <summary>
    /// The criteria of a characteristic filter: classes, special categories and tags. An empty
    /// list does not restrict, so a filter without any entry lets every characteristic pass.
    /// </summary>
    public class FilterNode
    {
        /// <summary>
        /// The classes a characteristic may have.
        /// </summary>
        public List<Guid> ClassIds { get; set; } = new List<Guid>();

        /// <summary>
        /// The special categories a characteristic may have.
        /// </summary>
        public List<Guid> SpecialCategoryIds { get; set; } = new List<Guid>();

        /// <summary>
        /// The tags of which a characteristic must carry at least one.
        /// </summary>
        public List<Guid> CharacteristicTagIds { get; set; } = new List<Guid>();

        /// <summary>
        /// The criteria as text. Two filters with the same criteria have the same description,
        /// whatever the order of their entries.
        /// </summary>
        public string Description =>
            $"Classes: {string.Join(",", ClassIds.OrderBy(i => i))}; " +
            $"SpecialCategories: {string.Join(",", SpecialCategoryIds.OrderBy(i => i))}; " +
            $"Tags: {string.Join(",", CharacteristicTagIds.OrderBy(i => i))}";

        /// <summary>
        /// True when the characteristic meets every criterion.
        /// </summary>
        public bool MatchFilter(Characteristic characteristic)
        {
            if (characteristic == null)
            {
                return false;
            }

            if (ClassIds.Any() && !ClassIds.Contains(characteristic.ClassId))
            {
                return false;
            }

            if (SpecialCategoryIds.Any() && !SpecialCategoryIds.Contains(characteristic.SpecialCategoryId))
            {
                return false;
            }

            if (CharacteristicTagIds.Any() &&
                characteristic.TaggedCharacteristics?.Any(t => CharacteristicTagIds.Contains(t.CharacteristicTagId)) != true)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The CAD handles of all stamps of the characteristics.
        /// </summary>
        public static ICollection<string> GetAllStampHandles(IEnumerable<Characteristic> characteristics)
        {
            return GetStampHandles(characteristics);
        }

        /// <summary>
        /// The CAD handles of the stamps of the characteristics, each handle once.
        /// </summary>
        protected static ICollection<string> GetStampHandles(IEnumerable<Characteristic> characteristics)
        {
            return characteristics?
                   .Where(c => c?.Stamps != null)
                   .SelectMany(c => c.Stamps)
                   .Where(s => s?.ReferencedCadStamps != null)
                   .SelectMany(s => s.ReferencedCadStamps)
                   .Select(r => r.Handle)
                   .Where(h => !string.IsNullOrEmpty(h))
                   .Distinct()
                   .ToList()
                   ?? new List<string>();
        }
    }
}
