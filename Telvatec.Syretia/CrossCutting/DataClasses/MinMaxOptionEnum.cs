namespace Telvatec.Syretia.CrossCutting.DataClasses
{
    /// <summary>
    /// How a min/max dimension is turned into nominal value and tolerances.
    /// </summary>
    public enum MinMaxOptionEnum
    {
        Neither,
        Dimension,
        Minus,
        MinusDimensioned,
        ToleranceTable,
        UseTolerance,
        SetToDefaultValue
    }
}
