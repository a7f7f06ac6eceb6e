namespace Telvatec.Syretia.CrossCutting.DataClasses.Json
{
    /// <summary>
    /// The kind of measurement the exported plan is made for.
    /// </summary>
    public enum MeasurementDataType
    {
        /// <summary>
        /// Coordinate measuring machine
        /// </summary>
        CMM
    }
}
