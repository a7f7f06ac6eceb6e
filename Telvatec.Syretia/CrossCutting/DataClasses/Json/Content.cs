namespace Telvatec.Syretia.CrossCutting.DataClasses.Json
{
    /// <summary>
    /// The text content of an exported table cell.
    /// </summary>
    public class Content
    {
        public string Text { get; set; }
    }
}
