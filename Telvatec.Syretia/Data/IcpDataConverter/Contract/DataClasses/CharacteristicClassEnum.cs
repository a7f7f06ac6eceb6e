namespace Telvatec.Syretia.Data.IcpDataConverter.Contract.DataClasses
{
    /// <summary>
    /// Class of a characteristic of an *.icp file; the numbers are the OldTelvatecId of the
    /// characteristic classes.
    /// </summary>
    public enum CharacteristicClassEnum
    {
        Undefined = 0,
        DIM_ = 1,
        FTOL = 2,
        trz = 3
    }
}
