/*
 * Flat data holder for one characteristic of the version 2 export model; it only stores values and
 * checks nothing. Its Guid identifiers such as ClassId and SpecialCategoryId are not nullable, so
 * an unset one reads as Guid.Empty rather than null.
 */
using System;
using System.Collections.Generic;

namespace Telvatec.Syretia.CrossCutting.DataClasses.ExportModel
{
    /// <summary>
    /// A characteristic with its first stamp. Attributive characteristics leave the numeric members empty.
    /// </summary>
    public class CharacteristicModel
    {
        public Guid Id { get; set; }
        /// <summary>
        /// Nullable, unlike the other source ids, so an absent source can be told apart from
        /// Guid.Empty.
        /// </summary>
        public Guid? SourceId { get; set; }
        public Guid CompareSourceId { get; set; }
        public Guid DirectCompareSourceId { get; set; }
        public string CharacteristicType { get; set; }
        public Guid ClassId { get; set; }
        public Guid SpecialCategoryId { get; set; }
        public List<Guid> CharacteristicTagIds { get; set; }
        public string Value { get; set; }
        public string Requirement { get; set; }
        /// <summary>
        /// Nominal value and tolerances are held as text, not numbers; nothing in this class parses
        /// them.
        /// </summary>
        public string NominalValue { get; set; }
        public string NominalUnit { get; set; }
        public string UpperTolerance { get; set; }
        public string LowerTolerance { get; set; }
        public string ToleranceUnit { get; set; }
        public string ToleranceTable { get; set; }
        public string ToleranceTableColumn { get; set; }
        public string MinMax { get; set; }
        public string Fit { get; set; }
        /// <summary>
        /// Reads 0 when never set, as it is a plain int.
        /// </summary>
        public int Count { get; set; }
        public string Conditions { get; set; }
        public string Reference { get; set; }
        public string ReferenceSystem { get; set; }
        /// <summary>
        /// Nullable, so it can stay empty, unlike Count.
        /// </summary>
        public int? IcpId { get; set; }
        public string Label { get; set; }
        public string Comment { get; set; }
        public ICollection<string> MultiCharacteristicSplitStampTexts { get; set; }
        public StampModel Stamp { get; set; }
    }
}
