using System.Windows.Controls;

namespace Telvatec.Syretia.Ui.InfraConvertWpf.Views
{
    /// <summary>
    /// Interaction logic for RecoveryView.xaml
    /// </summary>
    public partial class RecoveryView : UserControl
    {
        public RecoveryView()
        {
            this.InitializeComponent();
        }
    }
}
