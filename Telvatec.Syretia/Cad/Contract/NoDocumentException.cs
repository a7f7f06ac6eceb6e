using System;

namespace Telvatec.Syretia.Cad.Contract
{
    /// <summary>
    /// A command was given while no document is open.
    /// </summary>
    public class NoDocumentException : Exception
    {
    }
}
