namespace Telvatec.Syretia.CrossCutting.DataClasses
{
    /// <summary>
    /// Which number a merged characteristic gets.
    /// </summary>
    public enum NumberOptionEnum
    {
        NumberSeparator,
        ReplaceOldWithNew
    }
}
