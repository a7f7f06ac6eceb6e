namespace Telvatec.Syretia.CrossCutting.DataClasses
{
    /// <summary>
    /// How nominal value and tolerances of a characteristic are filled.
    /// </summary>
    public enum SetValueOptionEnum
    {
        Nothing,
        PlusMinus,
        Minus,
        Toleranced,
        Dimensioned,
        UseTolerance,
        CharacteristicSetValues
    }
}
