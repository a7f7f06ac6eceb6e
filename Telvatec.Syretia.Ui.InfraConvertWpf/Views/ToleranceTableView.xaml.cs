/*
 * Code-behind for a user control that only loads its XAML markup.
 */
using System.Windows.Controls;

namespace Telvatec.Syretia.Ui.InfraConvertWpf.Views
{
    /// <summary>
    /// Interaction logic for ToleranceTableView.xaml
    /// </summary>
    public partial class ToleranceTableView : UserControl
    {
        public ToleranceTableView()
        {
            // Loads the markup that defines the control's content.
            this.InitializeComponent();
        }
    }
}
