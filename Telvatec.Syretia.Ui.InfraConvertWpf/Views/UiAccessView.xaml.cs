using System.Windows.Controls;

namespace Telvatec.Syretia.Ui.InfraConvertWpf.Views
{
    /// <summary>
    /// Interaction logic for UiAccessView.xaml
    /// </summary>
    public partial class UiAccessView : UserControl
    {
        public UiAccessView()
        {
            this.InitializeComponent();
        }
    }
}
