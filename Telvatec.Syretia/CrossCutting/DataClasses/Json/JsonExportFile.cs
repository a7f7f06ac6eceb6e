using System;

namespace Telvatec.Syretia.CrossCutting.DataClasses.Json
{
    /// <summary>
    /// A drawing file, named after its original file name.
    /// </summary>
    public class JsonExportFile
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }
}
