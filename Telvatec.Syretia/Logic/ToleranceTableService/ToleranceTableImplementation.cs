using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Telvatec.Syretia.Logic.ToleranceTableService.Contract;

namespace Telvatec.Syretia.Logic.ToleranceTableService
{
    /// <summary>
    /// A tolerance table with its values, as read from one definition file (*.json) of the
    /// tolerance table folder.
    /// </summary>
    public class ToleranceTableImplementation : ToleranceTable
    {
        [JsonConstructor]
        public ToleranceTableImplementation(Guid id, string name, ToleranceTableGroup group, bool enabled, string description)
            : base(id, name, group, enabled, description)
        {
        }

        /// <summary>
        /// Version of the definition
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Names of the tolerance columns, e.g. the tolerance classes
        /// </summary>
        public List<string> Columns { get; set; } = new List<string>();

        /// <summary>
        /// Ranges of the nominal value with their tolerance per column
        /// </summary>
        public List<ToleranceTableRow> Rows { get; set; } = new List<ToleranceTableRow>();
    }
}
