namespace Telvatec.Syretia.CrossCutting.DataClasses
{
    /// <summary>
    /// Which properties of a stamp are taken from its stamp template. PropAll takes every stamp
    /// property, All also everything else the template holds.
    /// </summary>
    [System.Flags]
    public enum UseTemplateBitFlags
    {
        None = 0,
        Color = 1,
        Measuring = 2,
        StampData = 4,
        PropAll = Color | Measuring | StampData,
        All = int.MaxValue
    }
}
