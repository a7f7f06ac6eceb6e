using System.Collections.Generic;
using Telvatec.Syretia.Logic.ToleranceTableService.Contract;

namespace Telvatec.Syretia.Logic.ToleranceTableService
{
    /// <summary>
    /// One range of nominal values of a tolerance table: from Over up to and including UpTo.
    /// </summary>
    public class ToleranceTableRow
    {
        public decimal Over { get; set; }

        public decimal UpTo { get; set; }

        /// <summary>
        /// Tolerance per column name; a column without a value in this range is left out.
        /// </summary>
        public Dictionary<string, Tolerance> Tolerances { get; set; } = new Dictionary<string, Tolerance>();
    }
}
