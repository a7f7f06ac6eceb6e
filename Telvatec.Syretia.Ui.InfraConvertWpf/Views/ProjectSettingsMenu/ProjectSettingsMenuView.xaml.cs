/*
 * Code-behind of the settings menu control; it only loads the XAML layout.
 */
using System.Windows.Controls;

namespace Telvatec.Syretia.Ui.InfraConvertWpf.Views.ProjectSettingsMenu
{
    /// <summary>
    /// Interaction logic for ProjectSettingsMenuView.xaml
    /// </summary>
    public partial class ProjectSettingsMenuView : UserControl
    {
        public ProjectSettingsMenuView()
        {
            // Without this call the control would stay empty.
            this.InitializeComponent();
        }
    }
}
