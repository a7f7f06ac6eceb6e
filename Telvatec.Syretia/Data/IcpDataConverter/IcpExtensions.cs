using System;
using System.IO;

namespace Telvatec.Syretia.Data.IcpDataConverter
{
    /// <summary>
    /// ICP extensions.
    /// </summary>
    public static class IcpExtensions
    {
        #region BinaryReader

        /// <summary>
        /// Reads a double and safes it from the zero.
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        public static double ReadDoubleWithSafeZero(this BinaryReader reader)
        {
            // Every double read from the file goes through this, so values within 1E-05 of zero
            // come back as exactly 0.
            return reader.ReadDouble().SafeZero();
        }

        #endregion

        #region Double

        /// <summary>
        /// Safes zero.
        /// </summary>
        /// <param name="input">Value to check.</param>
        /// <param name="threshold">Threshold zero.</param>
        /// <returns></returns>
        public static double SafeZero(this double input, double threshold = 1E-05)
        {
            // The sign of the threshold is ignored. Values strictly between -1E-05 and 1E-05
            // become 0, so 4E-06 gives 0 while exactly 1E-05 is returned unchanged.
            var thV = Math.Abs(threshold);
            var thVNeg = thV * -1;
            if ((input > thVNeg) && (input < thV))
                return 0;

            return input;
        }

        #endregion
    }
}
