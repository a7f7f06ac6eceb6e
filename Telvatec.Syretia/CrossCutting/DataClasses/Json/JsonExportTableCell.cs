namespace Telvatec.Syretia.CrossCutting.DataClasses.Json
{
    /// <summary>
    /// A cell of an exported table.
    /// </summary>
    public class JsonExportTableCell
    {
        public int Row { get; set; }
        public int RowSpan { get; set; }
        public int Column { get; set; }
        public int ColumnSpan { get; set; }
        public Content Content { get; set; }
    }
}
