namespace Telvatec.Syretia.Ui.Interactivity.Contract
{
    /// <summary>
    /// The settings of a save file dialog. The filter lists file extensions without dot; after the
    /// dialog, FileName holds the chosen file.
    /// </summary>
    public class SaveFileDialogSettings
    {
        public bool AddExtension { get; set; }

        public bool CheckFileExists { get; set; }

        public bool CheckPathExists { get; set; } = true;

        public bool CreatePrompt { get; set; }

        public bool OverwritePrompt { get; set; } = true;

        public string DefaultExt { get; set; }

        public string FileName { get; set; }

        public string[] FileNames { get; set; }

        public string[] Filter { get; set; }

        /// <summary>
        /// The extension of <see cref="Filter"/> selected when the dialog opens.
        /// </summary>
        public string SelectedExt { get; set; }

        public string InitialDirectory { get; set; }

        public string Title { get; set; }
    }
}
