namespace Telvatec.Syretia.Ui.Interactivity.Contract
{
    /// <summary>
    /// The settings of a folder dialog; after the dialog, SelectedPath holds the chosen folder.
    /// </summary>
    public class FolderBrowserDialogSettings
    {
        public string Description { get; set; }

        public string SelectedPath { get; set; }
    }
}
