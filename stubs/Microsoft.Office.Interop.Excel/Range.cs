// Stand-in for Microsoft.Office.Interop.Excel, the COM interop of the Excel host program.
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// A cell or a block of cells.
    /// </summary>
    public interface Range
    {
        Range this[object Cell1, object Cell2 = null] { get; }

        int Row { get; }

        int Column { get; }

        Worksheet Worksheet { get; }

        object Value { get; set; }

        object Value2 { get; set; }
    }
}
