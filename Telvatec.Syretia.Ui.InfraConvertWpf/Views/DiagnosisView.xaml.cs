using System.Windows.Controls;

namespace Telvatec.Syretia.Ui.InfraConvertWpf.Views
{
    /// <summary>
    /// Interaction logic for DiagnosisView.xaml
    /// </summary>
    public partial class DiagnosisView : UserControl
    {
        public DiagnosisView()
        {
            this.InitializeComponent();
        }
    }
}
