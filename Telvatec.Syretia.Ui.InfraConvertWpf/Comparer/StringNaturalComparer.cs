using System.Collections;


namespace Telvatec.Syretia.Ui.InfraConvertWpf.Comparer
{
  /// <summary>
  ///   Provides natural string comparison
  /// </summary>
  public class StringNaturalComparer : IComparer
  {
    //when comparison returns numbers less or greater than 0 
    //refer to MSDN
    /*
    Less than zero   This instance precedes obj in the sort order.
     
    Zero             This instance occurs in the same position in the sort order as obj.
     
    Greater than 
    zero             This instance follows obj in the sort order.
    */

    /// <summary>
    ///   Compare 2 objects as strings
    /// </summary>
    /// <param name="x">The first object to compare</param>
    /// <param name="y">The second object to compare</param>
    /// <returns>int</returns>
    public int Compare(object x, object y)
    {
      var xString = x as string;
      var yString = y as string;

      return Compare(xString, yString);
    }

    /// <summary>
    ///   Compare 2 strings using a natural comparison
    /// </summary>
    /// <param name="x">The first string to compare</param>
    /// <param name="y">The second string to compare</param>
    /// <returns>int</returns>
    public int Compare(string x, string y)
    {
      // Null sorts after every string, and two nulls are equal.
      if ((x == null) && (y == null)) return 0;
      if (x == null) return 1;
      if (y == null) return -1;

      var xLen = x.Length;
      var yLen = y.Length;

      //set some arbitrary counters for x and y strings
      int xCounter;
      // Separate counters are needed because equal numbers can span different lengths, such as
      // "007" and "7".
      int yCounter;
      // When one string runs out with every compared part equal, the result is the full length
      // difference, so "a7b" (3) sorts before "a007b" (5).
      for (xCounter = 0, yCounter = 0; xCounter < xLen && yCounter < yLen; xCounter++, yCounter++)
      {
        //if both chars are numeric, have to do a 'double' check 
        //to see where the numeric char ends to compare the whol number
        //and not just one char at a time
        //ie 12 comes after 2
        if (char.IsDigit(x[xCounter]) &&
            char.IsDigit(y[yCounter]))
        {
          // A run of digits is read as one whole number, so "a12" follows "a2" because 12 is
          // compared with 2, not '1' with '2'.
          long j;
          long k;

          //set the start of x numeral
          for (j = 0; xCounter < xLen && char.IsDigit(x[xCounter]); xCounter++)
            j = (j * 10L) + (x[xCounter] - '0');

          //set the start of y numeral
          for (k = 0; yCounter < yLen && char.IsDigit(y[yCounter]); yCounter++)
            k = (k * 10L) + (y[yCounter] - '0');

          //compare u and y numerals
          if (!Equals(j, k))
          {
            // Digit runs that differ only in leading zeros, such as "007" and "7", count as equal
            // and the scan goes on.
            return j.CompareTo(k);
          }
        }

        //while loop to a non matching char, or the end of the string
        //to compare the non matching chars ordinally
        if (xCounter < xLen && yCounter < yLen &&
            x[xCounter] != y[yCounter])
        {
          // Other characters compare by UTF-16 code, so case matters: "B" (66) sorts before "a"
          // (97).
          return x[xCounter] < y[yCounter] ? -1 : 1;
        }
      }

      //return if we've reached the end of either of the strings          
      return xLen - yLen;
    }
  }
}
