using System;

namespace Telvatec.Syretia.CrossCutting.DataClasses.Json
{
    /// <summary>
    /// A row of measurement data of the exported project.
    /// </summary>
    public class JsonExportDataRow
    {
        public Guid Id { get; set; }
    }
}
