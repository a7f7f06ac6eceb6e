namespace Telvatec.Syretia.Cad;
using System;
/// <summary>
/// Thrown when a wrapper is used after its native object was released, or before it was created.
/// </summary>
public class ImplementationIsNullException : Exception
{
    public ImplementationIsNullException()
        : base("The native implementation is null.")
    {
    }
}
