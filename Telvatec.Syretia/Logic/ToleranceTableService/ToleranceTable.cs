/*
 * Holds a tolerance table's selection data, set only by the constructor; the derived
 * ToleranceTableImplementation adds the columns and rows read from a definition file.
 */
using System;
using Telvatec.Syretia.Logic.ToleranceTableService.Contract;

namespace Telvatec.Syretia.Logic.ToleranceTableService
{
    /// <summary>
    /// A tolerance table as it is offered for selection, without its values.
    /// </summary>
    public class ToleranceTable : IToleranceTable
    {
        public ToleranceTable(Guid id, string name, ToleranceTableGroup group, bool enabled, string description)
        {
            Id = id;
            Name = name;
            Group = group;
            Enabled = enabled;
            Description = description;
        }

        public Guid Id { get; }

        public string Name { get; }

        /// <summary>
        /// Not part of IToleranceTable; ToleranceTableService.GetTables filters on it and on
        /// Enabled.
        /// </summary>
        public ToleranceTableGroup Group { get; }

        public bool Enabled { get; }

        public string Description { get; }
    }
}
