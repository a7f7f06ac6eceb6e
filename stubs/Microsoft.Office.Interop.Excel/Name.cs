// Stand-in for Microsoft.Office.Interop.Excel, the COM interop of the Excel host program.
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// A defined name, "Sheet!Key" when it belongs to a worksheet.
    /// </summary>
    public interface Name
    {
        string Name { get; }

        Range RefersToRange { get; }
    }
}
