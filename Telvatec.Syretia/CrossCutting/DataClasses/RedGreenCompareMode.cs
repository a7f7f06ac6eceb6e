namespace Telvatec.Syretia.CrossCutting.DataClasses
{
    /// <summary>
    /// When the compare colours are shown.
    /// </summary>
    public enum RedGreenCompareMode
    {
        AfterApplyStamp
    }
}
