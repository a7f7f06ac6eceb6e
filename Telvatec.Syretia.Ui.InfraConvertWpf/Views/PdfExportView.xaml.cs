using System.Windows.Controls;

namespace Telvatec.Syretia.Ui.InfraConvertWpf.Views
{
    /// <summary>
    /// Interaction logic for PdfExportView.xaml
    /// </summary>
    public partial class PdfExportView : UserControl
    {
        public PdfExportView()
        {
            this.InitializeComponent();
        }
    }
}
