namespace Telvatec.Syretia.Data.IcpDataConverter.Contract.DataClasses
{
    /// <summary>
    /// State of a characteristic of an *.icp file.
    /// </summary>
    public enum CharacteristicStateEnum
    {
        None
    }
}
