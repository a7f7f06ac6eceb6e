using System;
using System.Collections.Generic;

namespace Telvatec.Syretia.Cad.Contract
{
    /// <summary>
    /// A cad document, that is one drawing database of the kernel.
    /// </summary>
    public interface ICadDocument : IDisposable
    {
        /// <summary>
        /// Gets the pointer to the underlying native document.
        /// </summary>
        IntPtr NativePtr { get; }

        /// <summary>
        /// Gets the pointer to the drawing database of the document; commands on a synced
        /// document take it as argument.
        /// </summary>
        IntPtr NativeDatabasePtr { get; }

        int Id { get; set; }

        /// <summary>
        /// Returns the fonts replaced while reading: replaced font, font type, replacement.
        /// </summary>
        List<Tuple<string, int, string>> GetReplacedFonts();
    }
}
