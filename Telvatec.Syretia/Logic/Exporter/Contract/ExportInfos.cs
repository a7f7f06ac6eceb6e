/*
 * Two public static lookup tables map export attribute names to functions that read values for an
 * Excel export. The first table serves columns per characteristic, and the second serves single
 * values from an inspection plan version. A caller picks entries by name and runs the function on
 * its data. Each entry works independently of the others. The tables use the default string
 * comparer, so lookups match keys by exact, case-sensitive text.
 */
using System.Collections.Generic;
using System.Linq;
using Telvatec.Syretia.CrossCutting.DataClasses.Json;
using Telvatec.Syretia.CrossCutting.DataModel;

namespace Telvatec.Syretia.Logic.Exporter.Contract
{
    /// <summary>
    /// The characteristic table yields one value per input characteristic, in input order, through
    /// a deferred LINQ Select. The values are read only when the result is enumerated, and an empty
    /// input gives an empty sequence. Properties that need a cast to object are value types,
    /// because IEnumerable covariance does not cover value types; without the cast those lambdas
    /// would not fit the IEnumerable&lt;object&gt; signature. Keys may differ from the property
    /// they read, for example Conditions reads ConditionsString. The test plan selectors use
    /// null-conditional access, so a null version or a null Project yields null rather than
    /// throwing.
    /// </summary>
    public static class ExportInfos
    {
        /// <summary>
        ///     The characteristic export attributes that can be exported into the excel export,
        ///     mapped to the TableExportCharacteristic attribute name mapping.
        /// </summary>
        public static Dictionary<string, System.Func<IEnumerable<TableExportCharacteristic>, IEnumerable<object>>> ExcelCharacteristicAttributes
            = new Dictionary<string, System.Func<IEnumerable<TableExportCharacteristic>, IEnumerable<object>>>
            {
                { "StampText", e => e.Select(c => c.StampText) },
                { "Label", e => e.Select(c => c.Label) },
                { "Value", e => e.Select(c => c.Value) },
                { "NominalValue", e => e.Select(c => (object)c.NominalValue) },
                { "UpperTolerance", e => e.Select(c => (object)c.UpperTolerance) },
                { "LowerTolerance", e => e.Select(c => (object)c.LowerTolerance) },
                { "UpperLimit", e => e.Select(c => (object)c.UpperLimit) },
                { "LowerLimit", e => e.Select(c => (object)c.LowerLimit) },
                { "CharacteristicType", e => e.Select(c => c.CharacteristicType) },
                { "Class", e => e.Select(c => c.Class) },
                { "Fit", e => e.Select(c => c.Fit) },
                { "Comment", e => e.Select(c => c.Comment) },
                { "ToleranceTable", e => e.Select(c => c.ToleranceTable) },
                { "ToleranceTableColumn", e => e.Select(c => c.ToleranceTableColumn) },
                { "DrawingQuadrant", e => e.Select(c => c.DrawingQuadrant) },
                { "CharacteristicGraphic", e => e.Select(c => c.CharacteristicGraphic) },
                { "CharacteristicTypeId", e => e.Select(c => (object)c.CharacteristicTypeId) },
                { "CharacteristicClassId", e => e.Select(c => (object)c.CharacteristicClassId) },
                { "CharacteristicId", e => e.Select(c => c.CharacteristicId) },
                { "SpecialCategoryId", e => e.Select(c => (object)c.SpecialCategoryId) },
                { "SpecialCategoryText", e => e.Select(c => c.SpecialCategoryText) },
                { "CharacteristicKindId", e => e.Select(c => (object)c.CharacteristicTypeId) },
                { "SpecialCategory", e => e.Select(c => c.SpecialCategoryText) },
                { "Tags", e => e.Select(c => c.Tags) },
                { "Requirement", e => e.Select(c => c.Requirement) },
                { "CharacteristicTypeText", e => e.Select(c => c.SpecialCategoryText) },
                { "PositionX", e => e.Select(c => (object)c.PositionX) },
                { "PositionY", e => e.Select(c => (object)c.PositionY) },
                { "TargetX", e => e.Select(c => (object)c.TargetX) },
                { "TargetY", e => e.Select(c => (object)c.TargetY) },
                { "Radius", e => e.Select(c => (object)c.Radius) },
                { "DrawingSheet", e => e.Select(c => c.DrawingSheet) },
                { "SpecialCategoryGuid", e => e.Select(c => c.SpecialCategoryGuid) },
                { "NominalUnit", e => e.Select(c => c.NominalUnit) },
                { "ToleranceUnit", e => e.Select(c => c.ToleranceUnit) },
                { "Reference", e => e.Select(c => c.Reference) },
                { "ClassSymbol", e => e.Select(c => c.ClassSymbol) },
                { "Count", e => e.Select(c => (object)c.Count) },
                { "MinMax", e => e.Select(c => c.MinMax) },
                { "Conditions", e => e.Select(c => c.ConditionsString) },
                { "NominalText", e => e.Select(c => c.NominalText) },
                { "UpperToleranceText", e => e.Select(c => c.UpperToleranceText) },
                { "LowerToleranceText", e => e.Select(c => c.LowerToleranceText) }
            };

        /// <summary>
        ///     The test plan export attributes that can be exported into the excel export,
        ///     mapped to their value selectors on the test plan version.
        /// </summary>
        public static Dictionary<string, System.Func<InspectionPlanVersion, string>> ExcelTestPlanAttributes
            = new Dictionary<string, System.Func<InspectionPlanVersion, string>>
            {
                { "ProjectTitle", tpv => tpv?.Project?.Title },
                { "ProjectDescription", tpv => tpv?.Project?.Description },
                { "TestPlanTitle", tpv => tpv?.Title },
                { "TestPlanVersion", tpv => tpv?.Version },
                { "TestPlanDescription", tpv => tpv?.Description }
            };
    }
}
