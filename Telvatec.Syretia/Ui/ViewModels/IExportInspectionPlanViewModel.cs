namespace Telvatec.Syretia.Ui.ViewModels
{
    /// <summary>
    /// The export dialog of an inspection plan version, as the factory hands it out.
    /// </summary>
    public interface IExportInspectionPlanViewModel
    {
        void ShowExportDialog();
    }
}
