// Stand-in for Microsoft.Office.Interop.Excel, the COM interop of the Excel host program. It holds
// only the members the exporter calls; Excel itself provides them when it is installed.
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// A running Excel instance.
    /// </summary>
    public interface Application
    {
        bool Visible { get; set; }

        bool DisplayAlerts { get; set; }

        Workbooks Workbooks { get; }

        object Run(object Macro, params object[] Args);

        void Quit();
    }
}
