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

        /// <summary>
        /// The characteristic is optional.
        /// </summary>
        Optional = 8,

        /// <summary>
        /// The characteristic was duplicated from another document version.
        /// </summary>
        DocumentVersionDuplicate = 16,

        /// <summary>
        /// The characteristic was duplicated for a part program.
        /// </summary>
        PartProgramDuplicate = 32,

        /// <summary>
        /// The characteristic is evaluated statistically.
        /// </summary>
        statistically = 64,

        /// <summary>
        /// The characteristic is evaluated normally.
        /// </summary>
        normal = 128,

        /// <summary>
        /// The characteristic is an inspection dimension.
        /// </summary>
        InspectionDimension = 256,

        /// <summary>
        /// The characteristic is a copy of its source.
        /// </summary>
        Copy = 512,

        /// <summary>
        /// The characteristic is a clone of its source.
        /// </summary>
        Clone = 1024,

        /// <summary>
        /// The characteristic number is given automatically.
        /// </summary>
        AutoNumbering = 2048,

        /// <summary>
        /// The number was updated from the compare source.
        /// </summary>
        NumberUpdated = 4096,

        /// <summary>
        /// The characteristic was found again in a compared document.
        /// </summary>
        RefindSource = 8192,

        /// <summary>
        /// The characteristic is the target of a merge.
        /// </summary>
        MergeSource = 16384,

        /// <summary>
        /// The source was chosen by the user.
        /// </summary>
        CustomSource = 32768,

        /// <summary>
        /// The characteristic was rebuilt from its source.
        /// </summary>
        Rebuilded = 65536,
    }
}
