// Stand-in for Microsoft.Office.Interop.Excel, the COM interop of the Excel host program.
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// The access mode of a workbook saved under a new name.
    /// </summary>
    public enum XlSaveAsAccessMode
    {
        xlNoChange = 1
    }
}
