namespace Telvatec.Syretia.Ui.InfraConvertWpf.Views.ApplicationSettings
{
    using System.Windows.Controls;

    public partial class ApplicationSettingsImportView : UserControl
    {
        /// <summary>
        /// Named XAML elements are null until InitializeComponent has run.
        /// </summary>
        public ApplicationSettingsImportView()
        {
            this.InitializeComponent();
        }
    }
}
