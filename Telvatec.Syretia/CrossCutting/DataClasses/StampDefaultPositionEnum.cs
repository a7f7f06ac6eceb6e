namespace Telvatec.Syretia.CrossCutting.DataClasses
{
    /// <summary>
    /// Where a new stamp is placed beside its drawing text.
    /// </summary>
    public enum StampDefaultPositionEnum
    {
        Auto,
        Left,
        Right,
        Top,
        Bottom
    }
}
