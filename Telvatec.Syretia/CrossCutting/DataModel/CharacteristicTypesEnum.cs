namespace Telvatec.Syretia.CrossCutting.DataModel
{
    /// <summary>
    /// None is the default value for a characteristic whose type is not yet set.
    /// </summary>
    public enum CharacteristicTypesEnum
    {
        None,
        Variable, //quantitativesMerkmal (veralteter EDV-Begriff: MessbaresMerkmal)
        Attributive, //qualitativesMerkmal (veralteter EDV-Begriff: MessfreiesMerkmal)
        Nominal,
        Object,
        Process
    }
}
