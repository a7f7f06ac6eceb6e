using System.Windows.Controls;

namespace Telvatec.Syretia.Ui.InfraConvertWpf.Views
{
    /// <summary>
    /// Interaction logic for SvgExportView.xaml
    /// </summary>
    public partial class SvgExportView : UserControl
    {
        public SvgExportView()
        {
            this.InitializeComponent();
        }
    }
}
