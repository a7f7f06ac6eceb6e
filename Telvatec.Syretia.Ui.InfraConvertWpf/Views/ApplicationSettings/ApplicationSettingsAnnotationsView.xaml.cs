/*
 * Code-behind for the annotations settings control, which only loads its XAML-defined content when
 * constructed.
 */
namespace Telvatec.Syretia.Ui.InfraConvertWpf.Views.ApplicationSettings
{
    using System.Windows.Controls;

    public partial class ApplicationSettingsAnnotationsView : UserControl
    {
        public ApplicationSettingsAnnotationsView()
        {
            this.InitializeComponent();
        }
    }
}
