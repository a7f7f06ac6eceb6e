namespace Telvatec.Syretia.Logic.Exporter.Contract.Enums
{
    /// <summary>
    /// The characteristic type written to the DFD key K2004. The DFD exporter looks a value up by
    /// the name of the characteristic's type, so every characteristic type name is listed here:
    /// measured types are variable (0), the others attributive (1).
    /// </summary>
    public enum DfdCharacteristicTypeEnum
    {
        Variable = 0,
        Attributive = 1,
        None = Variable,
        Nominal = Variable,
        MeasuredValue = Variable,
        Undefined = Variable,
        Object = Variable,
        Process = Variable,
        TypeInformation = Attributive
    }
}
