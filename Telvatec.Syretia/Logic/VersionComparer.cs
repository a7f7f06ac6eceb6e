/*
 * Orders inspection plan versions: if both version strings are one or two uppercase letters, they
 * are compared by their base-26 column value, otherwise by natural order. Ties fall back to an
 * ordinal title comparison.
 */
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataModel;
using System.Collections.Generic;
using System.Linq;

namespace Telvatec.Syretia.Logic
{
    public class VersionComparer : IComparer<InspectionPlanVersion>
    {
        /// <summary>
        /// Recurses on the prefix and maps 'A'..'Z' to 1..26 via lastChar - 64, so "AB" gives 26*1
        /// + 2 = 28.
        /// </summary>
        internal static int ColumnToNumber(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return 0;
            }

            char lastChar = text[text.Length - 1];
            return (26 * ColumnToNumber(text.Remove(text.Length - 1)) + (lastChar - 64));
        }

        /// <summary>
        /// Reverses ColumnToNumber: 28 gives modulus 1 (letter 'B') and result 1, which becomes
        /// prefix "A", giving "AB".
        /// </summary>
        internal static string NumberToColumn(int number)
        {
            if (number < 1)
            {
                return string.Empty;
            }

            int modulus = ((number - 1) % 26);
            int result = (number - modulus) / 26;
            char letter = (char)(65 + modulus);
            return (NumberToColumn(result) + letter);
        }

        internal static bool IsColumn(string columnName)
        {
            // An empty string also passes, since All is true for no characters, and then maps to
            // 0.
            if (columnName.Length >= 3) return false;
            return columnName.All(char.IsUpper);
        }

        public int Compare(InspectionPlanVersion x, InspectionPlanVersion y)
        {
            // A null on either side counts as equal.
            if (null == x || null == y)
            {
                return 0;
            }

            if (IsColumn(x.Version) && IsColumn(y.Version))
            {
                var xCol = ColumnToNumber(x.Version);
                var yCol = ColumnToNumber(y.Version);
                if (xCol == yCol)
                {
                    return string.Compare(x.Title, y.Title, System.StringComparison.Ordinal);
                }
                return xCol.CompareTo(yCol);
            }

            var res = NaturalOrderComparer.Instance.Compare(x.Version, y.Version);
            if (res == 0)
                return string.Compare(x.Title, y.Title, System.StringComparison.Ordinal);
            return res;
        }
    }
}
