namespace Telvatec.Syretia.Logic.Exporter.Contract.Enums
{
    /// <summary>
    /// The characteristic type written to the DFD key K2004. The DFD exporter looks a value up by
    /// the name of the characteristic's type, so every characteristic type name is listed here:
    /// attributive characteristics are attributive (1), all other types variable (0).
    /// </summary>
    public enum DfdCharacteristicTypeEnum
    {
        Variable = 0,
        Attributive = 1,
        None = Variable,
        Nominal = Variable,
        Object = Variable,
        Process = Variable
    }
}
