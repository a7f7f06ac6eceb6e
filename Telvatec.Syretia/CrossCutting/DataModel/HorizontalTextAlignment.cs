namespace Telvatec.Syretia.CrossCutting.DataModel
{
    /// <summary>
    /// Horizontal alignment of an annotation text.
    /// </summary>
    public enum HorizontalTextAlignment
    {
        Left,
        Center,
        Right
    }
}
