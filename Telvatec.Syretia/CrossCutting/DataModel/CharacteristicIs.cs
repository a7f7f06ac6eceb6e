using System;

namespace Telvatec.Syretia.CrossCutting.DataModel
{
    /// <summary>
    /// Could this characteristic be something,
    /// like duplicate or obsolete?
    /// </summary>
    [Flags]
    public enum CharacteristicIs
    {
        /// <summary>
        /// Nothing special.
        /// </summary>
        Nothing = 0,
        /// <summary>
        /// Flag value, so it can be combined with later markers.
        /// </summary>
        Duplicate = 1
    }
}
