using System.Windows.Controls;

namespace Telvatec.Syretia.Ui.InfraConvertWpf.Views
{
    /// <summary>
    /// Interaction logic for ProjectExplorerView.xaml
    /// </summary>
    public partial class ProjectExplorerView : UserControl
    {
        public ProjectExplorerView()
        {
            this.InitializeComponent();
        }
    }
}
