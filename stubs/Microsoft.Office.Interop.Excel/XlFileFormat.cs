// Stand-in for Microsoft.Office.Interop.Excel, the COM interop of the Excel host program.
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
