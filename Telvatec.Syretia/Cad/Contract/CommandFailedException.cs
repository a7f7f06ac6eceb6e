using System;

namespace Telvatec.Syretia.Cad.Contract
{
    /// <summary>
    /// A command ended with an error.
    /// </summary>
    public class CommandFailedException : Exception
    {
        public CommandFailedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
