/*
 * Partial code-behind whose sole job is loading the control's XAML layout; it adds no logic.
 */
using System.Windows.Controls;

namespace Telvatec.Syretia.Ui.InfraConvertWpf.Views
{
    /// <summary>
    /// Interaction logic for RecentFilesView.xaml
    /// </summary>
    public partial class RecentFilesView : UserControl
    {
        public RecentFilesView()
        {
            // Creates the elements declared in XAML; skipping it would leave an empty control.
            this.InitializeComponent();
        }
    }
}
