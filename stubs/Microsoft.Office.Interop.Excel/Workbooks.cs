// Stand-in for Microsoft.Office.Interop.Excel, the COM interop of the Excel host program.
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// The open workbooks of an Excel instance.
    /// </summary>
    public interface Workbooks
    {
        Workbook Open(string Filename, params object[] Options);
    }
}
