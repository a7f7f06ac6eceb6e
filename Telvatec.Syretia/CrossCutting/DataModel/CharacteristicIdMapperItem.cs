using System;
using System.Collections.Generic;

namespace Telvatec.Syretia.CrossCutting.DataModel
{
    /// <summary>
    /// Assigns an ICP characteristic id to a special category and to characteristic tags.
    /// </summary>
    public class CharacteristicIdMapperItem
    {
        /// <summary>
        /// ICP id
        /// </summary>
        public int IcpId { get; set; }

        /// <summary>
        /// Special category the ICP id maps to
        /// </summary>
        public SpecialCategory SpecialCategory { get; set; }

        /// <summary>
        /// Ids of the characteristic tags the ICP id maps to
        /// </summary>
        public ICollection<Guid> AssignedTagGuids { get; set; }
    }
}
