namespace Telvatec.Syretia.CrossCutting.DataModel
{
    /// <summary>
    /// Vertical alignment of an annotation text.
    /// </summary>
    public enum VerticalTextAlignment
    {
        Top,
        Center,
        Bottom
    }
}
