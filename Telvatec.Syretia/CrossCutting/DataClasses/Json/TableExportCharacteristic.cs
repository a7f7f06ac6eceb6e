namespace Telvatec.Syretia.CrossCutting.DataClasses.Json
{
    /// <summary>
    /// One row of the table export (CSV and Excel). A characteristic with several stamps gives one
    /// row per stamp, and one with a count above one is split into ".n" rows.
    /// </summary>
    public class TableExportCharacteristic
    {
        public string StampText { get; set; }
        public string Label { get; set; }
        public string Value { get; set; }
        public decimal? NominalValue { get; set; }
        public decimal? UpperTolerance { get; set; }
        public decimal? LowerTolerance { get; set; }
        public decimal? UpperLimit { get; set; }
        public decimal? LowerLimit { get; set; }
        public string CharacteristicType { get; set; }
        public string Class { get; set; }
        public string Fit { get; set; }
        public string Comment { get; set; }
        public string ToleranceTable { get; set; }
        public string ToleranceTableColumn { get; set; }
        public string DrawingQuadrant { get; set; }
        public string CharacteristicGraphic { get; set; }
        public int? CharacteristicTypeId { get; set; }
        public int? CharacteristicClassId { get; set; }
        public string CharacteristicId { get; set; }
        public int Count { get; set; }
        public int? SpecialCategoryId { get; set; }
        public string SpecialCategoryText { get; set; }
        public string SpecialCategoryGuid { get; set; }
        public string Tags { get; set; }
        public string Requirement { get; set; }
        public double? PositionX { get; set; }
        public double? PositionY { get; set; }
        public double? TargetX { get; set; }
        public double? TargetY { get; set; }
        public double? Radius { get; set; }
        public string Reference { get; set; }
        public string DrawingSheet { get; set; }
        public string NominalUnit { get; set; }
        public string ToleranceUnit { get; set; }
        public string ClassSymbol { get; set; }
        public string MinMax { get; set; }
        public string ConditionsString { get; set; }
        public string NominalText { get; set; }
        public string UpperToleranceText { get; set; }
        public string LowerToleranceText { get; set; }
        public string Prefix { get; set; }
        public string Postfix { get; set; }
        public int CharacteristicNumber { get; set; }

        /// <summary>
        /// Copies all values into a new row; used for the ".n" rows of a split characteristic.
        /// </summary>
        public TableExportCharacteristic ShallowCopy()
        {
            return (TableExportCharacteristic)MemberwiseClone();
        }
    }
}
