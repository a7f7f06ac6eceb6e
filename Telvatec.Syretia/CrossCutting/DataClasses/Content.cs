namespace Telvatec.Syretia.CrossCutting.DataClasses
{
    /// <summary>
    /// Content of a CAD table cell.
    /// </summary>
    public class Content
    {
        public string Text { get; set; }
    }
}
