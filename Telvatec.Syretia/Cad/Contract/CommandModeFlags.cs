using System;

namespace Telvatec.Syretia.Cad.Contract
{
    /// <summary>
    /// What a running command waits for.
    /// </summary>
    [Flags]
    public enum CommandModeFlags
    {
        None = 0,
        Input = 1,
        Point = 2
    }
}
