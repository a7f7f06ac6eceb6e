using System;
using System.Collections.Generic;
using Telvatec.Syretia.Logic.CadCommands.Contract;

namespace Telvatec.Syretia.CrossCutting.DataClasses.Json
{
    /// <summary>
    /// A drawing of the measure plan with its index, revision, extent and the quadrants of its characteristics.
    /// </summary>
    public class JsonExportPlan
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Index { get; set; }
        public string Revision { get; set; }
        public ParamsModelExtent Extent { get; set; }
        public ICollection<CharacteristicQuadrant> QuadrantInformation { get; set; }
    }
}
