using System;
using System.Collections.Generic;

namespace Telvatec.Syretia.CrossCutting.DataClasses.Json
{
    /// <summary>
    /// The exported project with its inspection plan versions.
    /// </summary>
    public class JsonExportProject
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public ICollection<JsonExportInspectionPlanVersion> InspectionPlanVersions { get; set; }
    }
}
