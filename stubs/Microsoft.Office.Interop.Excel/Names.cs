// Stand-in for Microsoft.Office.Interop.Excel, the COM interop of the Excel host program.
using System.Collections;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// The defined names of a workbook or worksheet.
    /// </summary>
    public interface Names : IEnumerable
    {
    }
}
