using System.Collections.Generic;
using System.Linq;

namespace Telvatec.Syretia.CrossCutting.DataModel
{
    /// <summary>
    /// A named filter kept in the settings. Exports apply it when UseForExport is set; with
    /// several such filters one file is written per filter.
    /// </summary>
    public class ExportFilterNode : FilterNode
    {
        /// <summary>
        /// The name under which the filter is saved.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// True when exports apply this filter.
        /// </summary>
        public bool UseForExport { get; set; }

        /// <summary>
        /// A copy with its own lists, so editing the copy leaves this filter unchanged.
        /// </summary>
        public ExportFilterNode Clone()
        {
            var clone = new ExportFilterNode { Name = Name };
            clone.AssignFrom(this);
            return clone;
        }

        /// <summary>
        /// Takes over the criteria and the export flag of another filter; the name stays.
        /// </summary>
        public void AssignFrom(ExportFilterNode other)
        {
            if (other == null)
            {
                return;
            }

            UseForExport = other.UseForExport;
            ClassIds = other.ClassIds.ToList();
            SpecialCategoryIds = other.SpecialCategoryIds.ToList();
            CharacteristicTagIds = other.CharacteristicTagIds.ToList();
        }

        /// <summary>
        /// The CAD handles of the stamps of the characteristics that pass the filter.
        /// </summary>
        public ICollection<string> GetFilteredStampHandles(IEnumerable<Characteristic> characteristics)
        {
            return GetStampHandles(characteristics?.Where(MatchFilter));
        }

        /// <summary>
        /// The CAD handles of the stamps of the characteristics that do not pass the filter.
        /// </summary>
        public ICollection<string> GetUnfilteredStampHandles(IEnumerable<Characteristic> characteristics)
        {
            return GetStampHandles(characteristics?.Where(c => !MatchFilter(c)));
        }
    }
}
