namespace Telvatec.Syretia.CrossCutting.DataClasses
{
    /// <summary>
    /// Whether a characteristic is created for a kind of drawing text.
    /// </summary>
    public enum CreateCharacteristicOptionEnum
    {
        Never,
        SingleSelect,
        Always,
        NewCharacteristic,
        NewStamp
    }
}
