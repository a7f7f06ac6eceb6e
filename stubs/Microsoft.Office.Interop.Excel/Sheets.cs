// Stand-in for Microsoft.Office.Interop.Excel, the COM interop of the Excel host program.
using System.Collections;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// The worksheets of a workbook.
    /// </summary>
    public interface Sheets : IEnumerable
    {
    }
}
