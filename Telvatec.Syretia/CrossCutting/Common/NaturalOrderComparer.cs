using System;
using System.Collections.Generic;

namespace Telvatec.Syretia.CrossCutting.Common
{
    /// <summary>
    /// Compares strings so that runs of digits count by their number: "A2" comes before "A10".
    /// Other text is compared ignoring case; null comes first.
    /// </summary>
    public class NaturalOrderComparer : IComparer<string>
    {
        public static NaturalOrderComparer Instance { get; } = new NaturalOrderComparer();

        public int Compare(string x, string y)
        {
            if (x == null || y == null)
            {
                return x == null ? (y == null ? 0 : -1) : 1;
            }

            int i = 0, j = 0;
            while (i < x.Length && j < y.Length)
            {
                if (char.IsDigit(x[i]) && char.IsDigit(y[j]))
                {
                    var numberX = ReadRun(x, ref i, true);
                    var numberY = ReadRun(y, ref j, true);
                    var trimmedX = numberX.TrimStart('0');
                    var trimmedY = numberY.TrimStart('0');
                    var result = trimmedX.Length != trimmedY.Length
                        ? trimmedX.Length.CompareTo(trimmedY.Length)
                        : string.CompareOrdinal(trimmedX, trimmedY);
                    if (result != 0)
                    {
                        return result;
                    }
                }
                else
                {
                    var textX = ReadRun(x, ref i, false);
                    var textY = ReadRun(y, ref j, false);
                    var result = string.Compare(textX, textY, StringComparison.CurrentCultureIgnoreCase);
                    if (result != 0)
                    {
                        return result;
                    }
                }
            }

            return (x.Length - i).CompareTo(y.Length - j);
        }

        /// <summary>
        /// The run of digits, or of other characters, that starts at the index; moves the index
        /// behind it.
        /// </summary>
        private static string ReadRun(string text, ref int index, bool digits)
        {
            var start = index;
            while (index < text.Length && char.IsDigit(text[index]) == digits)
            {
                index++;
            }

            return text.Substring(start, index - start);
        }
    }
}
