using System;

namespace Telvatec.Syretia.Cad.Contract
{
    /// <summary>
    /// The answer of the kernel to one command.
    /// </summary>
    public class CommandResult
    {
        public CommandResultEnum Result { get; set; }

        public string ErrorMessage { get; set; }

        public Exception Exception { get; set; }

        /// <summary>
        /// Gets or sets the data the command returns, as JSON.
        /// </summary>
        public string JsonResult { get; set; }
    }
}
