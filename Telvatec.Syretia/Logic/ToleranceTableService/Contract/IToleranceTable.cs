using System;

namespace Telvatec.Syretia.Logic.ToleranceTableService.Contract
{
    /// <summary>
    /// A tolerance table as it is offered for selection.
    /// </summary>
    public interface IToleranceTable
    {
        Guid Id { get; }

        string Name { get; }

        string Description { get; }

        bool Enabled { get; }
    }
}
