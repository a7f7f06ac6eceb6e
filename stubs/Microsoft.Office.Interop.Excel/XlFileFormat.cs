// Stand-in for Microsoft.Office.Interop.Excel, the COM interop of the Excel host program. It holds
// only the members the exporter calls; Excel itself provides them when it is installed.
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// The file formats a workbook is saved in.
    /// </summary>
    public enum XlFileFormat
    {
        xlUnicodeText = 42,
        xlExcel8 = 56,
        xlOpenXMLWorkbook = 51,
        xlOpenXMLWorkbookMacroEnabled = 52
    }
}
