using System;

namespace Telvatec.Syretia.Cad.Contract
{
    /// <summary>
    /// The cad kernel; one per program, created before the first document.
    /// </summary>
    public interface ICadKernel : IDisposable
    {
        /// <summary>
        /// Gets the pointer to the underlying native kernel.
        /// </summary>
        IntPtr NativePtr { get; }
    }
}
