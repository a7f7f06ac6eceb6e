using System;
using System.Collections.Generic;

namespace Telvatec.Syretia.Logic.ToleranceTableService.Contract
{
    /// <summary>
    /// Looks up tolerances in the tolerance table definitions and in the ISO fit system.
    /// </summary>
    public interface IToleranceTableService
    {
        /// <summary>
        /// The tolerance of an ISO fit such as "H7" or "g6" for the nominal size in mm; null when
        /// the fit or the size is not covered.
        /// </summary>
        Tolerance GetFitTolerance(decimal nominal, string fit);

        /// <summary>
        /// The tolerance of the table column for the nominal value; empty (no limits) when no range
        /// holds the value. Throws <see cref="UnknownToleranceFieldException"/> when the table or
        /// the column is unknown.
        /// </summary>
        Tolerance GetTolerance(decimal nominal, Guid table, string column);

        /// <summary>
        /// Whether the text is an ISO fit the service can look up.
        /// </summary>
        bool IsFit(string fit);

        /// <summary>
        /// Rounds a tolerance value to the precision the tables use.
        /// </summary>
        decimal Round(decimal value);

        /// <summary>
        /// The table with the id; null when there is none.
        /// </summary>
        IToleranceTable GetTable(Guid id);

        /// <summary>
        /// The table with the name; null when there is none.
        /// </summary>
        IToleranceTable GetTable(string name);

        /// <summary>
        /// The column names of the table; empty when there is none.
        /// </summary>
        IEnumerable<string> GetColumnNames(Guid id);

        /// <summary>
        /// The tables of the group, only the enabled ones when onlyEnabled is set.
        /// </summary>
        IEnumerable<IToleranceTable> GetTables(ToleranceTableGroup group, bool onlyEnabled);

        /// <summary>
        /// The version of the loaded table definitions.
        /// </summary>
        string GetDatabaseVersion();
    }
}
