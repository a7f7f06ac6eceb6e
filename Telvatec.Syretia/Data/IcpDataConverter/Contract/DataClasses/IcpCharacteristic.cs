/*
 * Holds one characteristic as it stands in an *.icp file, the element type of
 * File.Characteristics: its kind and class, nominal value with tolerances, the dimension text
 * split into parts, the view and CAD elements it refers to, and its stamp. It has no behaviour;
 * each reference-typed property may be left null, as nothing here sets or checks them.
 */
using System;
using System.Collections.Generic;
using Telvatec.Syretia.CrossCutting.DataClasses;

namespace Telvatec.Syretia.Data.IcpDataConverter.Contract.DataClasses
{
    /// <summary>
    /// A characteristic of an *.icp file.
    /// </summary>
    public class IcpCharacteristic
    {
        public CharacteristicTypeEnum Type { get; set; }

        public CharacteristicClassEnum Class { get; set; }

        public int Id { get; set; }

        public CharacteristicStateEnum State { get; set; }

        public Guid GUID { get; set; }

        public string Label { get; set; }

        public string DimensionText { get; set; }

        public string Comment { get; set; }

        public double NominalValue { get; set; }

        public double UpperTolerance { get; set; }

        public double LowerTolerance { get; set; }

        public bool UseToleranceTable { get; set; }

        public string ToleranceTableName { get; set; }

        public string ToleranceTableColumn { get; set; }

        /// <summary>
        /// Two split texts of the same type are kept side by side, one under Used and one under
        /// Parser, so the two can hold different parts.
        /// </summary>
        public CharacteristicTextElement UsedTextElements { get; set; }

        public CharacteristicTextElement ParserTextElements { get; set; }

        public string ParentCadBlockId { get; set; }

        public ViewParameter ViewParameter { get; set; }

        public double TextHeight { get; set; }

        public Point3D[] BoundingBox { get; set; }

        public Point3D TextPosition { get; set; }

        public string OriginalText { get; set; }

        public uint SpecialCharacteristicTypeId { get; set; }

        public string GraphicFileName { get; set; }

        public uint Count { get; set; }

        /// <summary>
        /// HasCadElements is a separate flag; nothing in this class ties it to whether
        /// CadElementInfos is null or empty.
        /// </summary>
        public bool HasCadElements { get; set; }

        public List<CadElementInfos> CadElementInfos { get; set; }

        public IcpStamp Stamp { get; set; }
    }
}
