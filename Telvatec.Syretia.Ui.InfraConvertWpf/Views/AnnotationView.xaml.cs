using System.Windows.Controls;

namespace Telvatec.Syretia.Ui.InfraConvertWpf.Views
{
    /// <summary>
    /// Interaction logic for AnnotationView.xaml
    /// </summary>
    public partial class AnnotationView : UserControl
    {
        public AnnotationView()
        {
            this.InitializeComponent();
        }
    }
}
