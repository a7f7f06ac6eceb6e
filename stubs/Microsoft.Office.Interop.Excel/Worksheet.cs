// Stand-in for Microsoft.Office.Interop.Excel, the COM interop of the Excel host program.
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// A worksheet of a workbook.
    /// </summary>
    public interface Worksheet
    {
        Names Names { get; }

        /// <summary>
        /// Indexed by a name or address, or by the first and last cell of a range.
        /// </summary>
        Range Range { get; }

        /// <summary>
        /// Indexed by row and column, both counted from 1.
        /// </summary>
        Range Cells { get; }
    }
}
