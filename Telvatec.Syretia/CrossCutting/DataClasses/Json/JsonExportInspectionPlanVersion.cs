using System;
using System.Collections.Generic;

namespace Telvatec.Syretia.CrossCutting.DataClasses.Json
{
    /// <summary>
    /// An exported inspection plan version with its attributes and drawing files.
    /// </summary>
    public class JsonExportInspectionPlanVersion
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Version { get; set; }
        public ICollection<KeyValuePair<string, string>> Attributes { get; set; }
        public ICollection<JsonExportFile> Files { get; set; }
    }
}
