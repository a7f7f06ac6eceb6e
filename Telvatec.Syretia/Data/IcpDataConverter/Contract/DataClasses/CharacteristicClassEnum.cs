namespace Telvatec.Syretia.Data.IcpDataConverter.Contract.DataClasses
{
    /// <summary>
    /// Class of a characteristic of an *.icp file. Other numbers stand for the characteristic
    /// class with that OldTelvatecId; FTOL is the linear dimension, DIM_ becomes FTOL and trz
    /// (theoretically exact dimension) becomes Undefined on import.
    /// </summary>
    public enum CharacteristicClassEnum
    {
        Undefined = 0,
        FTOL = 1,
        DIM_ = 11,
        trz = 12
    }
}
