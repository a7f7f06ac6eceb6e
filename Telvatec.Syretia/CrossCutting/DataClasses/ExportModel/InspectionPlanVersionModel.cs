using System;
using System.Collections.Generic;

namespace Telvatec.Syretia.CrossCutting.DataClasses.ExportModel
{
    /// <summary>
    /// An inspection plan version with its drawings and attributes.
    /// </summary>
    public class InspectionPlanVersionModel
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Version { get; set; }
        public string Description { get; set; }
        public DocumentModel[] Documents { get; set; }
        public List<KeyValuePair<string, string>> Attributes { get; set; }
    }
}
