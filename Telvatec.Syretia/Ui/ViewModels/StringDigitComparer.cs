using System.Collections.Generic;

namespace Telvatec.Syretia.Ui.ViewModels
{
    /// <summary>
    /// This class implements the IComparer interface
    /// and sorts Strings with digits in emlist generation view ascending.
    /// </summary>
    public class StringDigitComparer : IComparer<string>
    {
        /// <summary>
        /// Compares two strings and sorts it ascending
        /// </summary>
        /// <param name="x">strings to compare</param>
        /// <param name="y">strings to compare</param>
        /// <returns>A negative value if x is smaller, a positive value if x is greater, 0 if both are equal</returns>
        public int Compare(string? x, string? y)
        {
            // Two nulls are equal, and a null x sorts before any y. A null y is compared as an
            // empty string.
            if (x == null && y == null)
            {
                return 0;
            }

            if (x == null)
            {
                return -1;
            }

            if (y == null)
            {
                y = "";
            }

            int lenX = x.Length;
            int lenY = y.Length;
            // Separate indices are needed because equal numbers can be written with digit runs of
            // different lengths.
            for (int indexX = 0, indexY = 0; indexX < lenX && indexY < lenY; indexX++, indexY++)
            {
                // Digit runs are compared by numeric value, so "a9" sorts before "a10".
                if (char.IsDigit(x[indexX]) && char.IsDigit(y[indexY]))
                {
                    long resultX = 0;
                    while (indexX < lenX && char.IsDigit(x[indexX]))
                    {
                        resultX = resultX * 10 + x[indexX] - '0';
                        indexX++;
                    }

                    long resultY = 0;
                    while (indexY < lenY && char.IsDigit(y[indexY]))
                    {
                        resultY = resultY * 10 + y[indexY] - '0';
                        indexY++;
                    }

                    // Equal numbers continue at the first character after each run.
                    if (resultX != resultY)
                    {
                        return resultX > resultY ? 1 : -1;
                    }
                }

                // Other characters are compared by char code, so "B" sorts before "a".
                if (indexX < lenX && indexY < lenY && x[indexX] != y[indexY])
                {
                    return x[indexX] > y[indexY] ? 1 : -1;
                }
            }

            // When one string runs out, the shorter total length wins. For example, "a1" against
            // "a01" gives 2 - 3 = -1.
            return lenX - lenY;
        }
    }
}
