using System.Collections.Generic;

namespace Telvatec.Syretia.CrossCutting.DataClasses.Json
{
    /// <summary>
    /// A table taken from a drawing.
    /// </summary>
    public class JsonExportTable
    {
        public string Title { get; set; }
        public int Rows { get; set; }
        public int Columns { get; set; }
        public ICollection<JsonExportTableCell> Cells { get; set; }
    }
}
