namespace Telvatec.Syretia.Ui.Interactivity.Contract
{
    /// <summary>
    /// The settings of an open file dialog. The filter lists file extensions without dot; after
    /// the dialog, FileName and FileNames hold the chosen files.
    /// </summary>
    public class OpenFileDialogSettings
    {
        public bool AddExtension { get; set; }

        public bool CheckFileExists { get; set; }

        public bool CheckPathExists { get; set; } = true;

        public string DefaultExt { get; set; }

        public string FileName { get; set; }

        public string[] FileNames { get; set; }

        public string[] Filter { get; set; }

        /// <summary>
        /// The extension of <see cref="Filter"/> selected when the dialog opens.
        /// </summary>
        public string SelectedExt { get; set; }

        public string InitialDirectory { get; set; }

        public bool Multiselect { get; set; }

        public string Title { get; set; }
    }
}
