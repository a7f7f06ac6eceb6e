using System.Collections.Generic;
using Telvatec.Syretia.CrossCutting.DataModel;

namespace Telvatec.Syretia.Logic
{
    /// <summary>
    /// Comparer class is used to know whether the addendum or revision number of a position has changed.
    /// </summary>
    public class UniqueNumberEqualityComparer : IEqualityComparer<UniqueNumber>
    {
        /// <summary>
        /// Determines whether the specified character strings are equal.
        /// Two null parameters are equal.
        /// Two empty parameters are equal.
        /// A null parameter equals an empty parameter.
        /// </summary>
        public static bool EqualsWithNullAsEmpty(string a, string b)
        {
            // Only null and "" count as equal to each other; whitespace and letter case still
            // count as differences.
            return (string.IsNullOrEmpty(a) && string.IsNullOrEmpty(b)) || string.Equals(a, b);
        }

        /// <summary>
        /// Determines whether the specified parts are equal.
        /// </summary>
        public bool Equals(UniqueNumber x, UniqueNumber y)
        {
            // Two null numbers are equal, while null and non-null are never equal.
            if (x == null && y == null)
            {
                return true;
            }

            if (x == null || y == null)
            {
                return false;
            }

            // The number is compared first; prefix and postfix are checked only when the numbers
            // match.
            if (x.Number != y.Number)
            {
                return false;
            }

            if (!EqualsWithNullAsEmpty(x.Prefix, y.Prefix))
            {
                return false;
            }

            if (!EqualsWithNullAsEmpty(x.Postfix, y.Postfix))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns a hash code for the specified unique number.
        /// </summary>
        public int GetHashCode(UniqueNumber uniqueNumber)
        {
            // Number, prefix and postfix are combined with XOR, and a null or empty prefix or
            // postfix adds 0.
            return uniqueNumber.Number.GetHashCode() ^
                   (string.IsNullOrEmpty(uniqueNumber.Prefix) ? 0 : uniqueNumber.Prefix.GetHashCode()) ^
                   (string.IsNullOrEmpty(uniqueNumber.Postfix) ? 0 : uniqueNumber.Postfix.GetHashCode());
        }
    }
}
