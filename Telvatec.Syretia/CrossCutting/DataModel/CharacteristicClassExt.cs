using System;
using System.Collections.Generic;

namespace Telvatec.Syretia.CrossCutting.DataModel
{
    /// <summary>
    /// Characteristic class as read from CharacteristicClasses.json with the members that are not
    /// stored in the project: the template that assembles the requirement text.
    /// </summary>
    public class CharacteristicClassExt
    {
        /// <summary>
        /// ID of the characteristic class
        /// </summary>
        public Guid Id { get; set; }

        public ICollection<LocalizedCharacteristicClass> LocalizedProperties { get; set; }

        /// <summary>
        /// Template of the requirement text
        /// </summary>
        public string RequirementTemplate { get; set; }
    }
}
