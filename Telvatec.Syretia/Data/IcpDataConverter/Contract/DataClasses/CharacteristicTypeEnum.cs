namespace Telvatec.Syretia.Data.IcpDataConverter.Contract.DataClasses
{
    /// <summary>
    /// Type of a characteristic of an *.icp file.
    /// </summary>
    public enum CharacteristicTypeEnum
    {
        /// <summary>
        /// Measured value.
        /// </summary>
        Messwert,
        Information
    }
}
