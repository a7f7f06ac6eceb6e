namespace Telvatec.Syretia.CrossCutting.DataClasses
{
    /// <summary>
    /// Unit of a nominal value or tolerance; stored as number.
    /// </summary>
    public enum UnitEnum
    {
        None,
        Millimeter,
        Micrometer,
        Inch,
        Degree
    }
}
