using System;

namespace Telvatec.Syretia.Logic.ToleranceTableService.Contract
{
    /// <summary>
    /// Thrown when a tolerance table, column or range asked for does not exist.
    /// </summary>
    public class UnknownToleranceFieldException : Exception
    {
        public UnknownToleranceFieldException(string message)
            : base(message)
        {
        }
    }
}
