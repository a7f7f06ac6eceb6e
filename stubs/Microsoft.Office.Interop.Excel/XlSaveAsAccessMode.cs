// Stand-in for Microsoft.Office.Interop.Excel, the COM interop of the Excel host program. It holds
// only the members the exporter calls; Excel itself provides them when it is installed.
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
