using System;

namespace Telvatec.Syretia.CrossCutting.DataModel
{
    /// <summary>
    /// An enumerator for the different type of generating a characteristic.
    /// </summary>
    [Flags]
    public enum CharacteristicSourceTypeFlag
    {
        /// <summary>
        /// No specified source.
        /// </summary>
        Undefined = 0,

        /// <summary>
        /// One source of many others was defined as the main one by duplicating it.
        /// </summary>
        Duplicated = 1,

        /// <summary>
        /// A source characteristic was merged from other originally separated sources.
        /// </summary>
        Merged = 2,

        /// <summary>
        /// The characteristic inherited its number from the source characteristic and was not duplicated in the user interface.
        /// </summary>
        /// <remarks>
        /// This is for transition to the next version to handle the deletion of an "isGenerated" value in the database.
        /// </remarks>
        InheritedNumber = 4,
    }
}
