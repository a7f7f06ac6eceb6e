using System;
using System.Globalization;

namespace Telvatec.Syretia.CrossCutting.Common
{
    /// <summary>
    /// Raised after the program's culture has changed.
    /// </summary>
    public class CultureChangedEventArgs : EventArgs
    {
        public CultureChangedEventArgs(CultureInfo culture)
        {
            Culture = culture;
        }

        /// <summary>
        /// The new culture.
        /// </summary>
        public CultureInfo Culture { get; }
    }
}
