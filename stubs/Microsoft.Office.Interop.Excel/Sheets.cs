// Stand-in for Microsoft.Office.Interop.Excel, the COM interop of the Excel host program. It holds
// only the members the exporter calls; Excel itself provides them when it is installed.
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
