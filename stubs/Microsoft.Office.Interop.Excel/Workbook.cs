// Stand-in for Microsoft.Office.Interop.Excel, the COM interop of the Excel host program.
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// An open workbook.
    /// </summary>
    public interface Workbook
    {
        Sheets Worksheets { get; }

        Names Names { get; }

        void SaveAs(object Filename, object FileFormat, object Password, object WriteResPassword,
            object ReadOnlyRecommended, object CreateBackup, XlSaveAsAccessMode AccessMode,
            object ConflictResolution, object AddToMru, object TextCodepage, object TextVisualLayout,
            object Local);

        void Close(object SaveChanges, object Filename, object RouteWorkbook);
    }
}
