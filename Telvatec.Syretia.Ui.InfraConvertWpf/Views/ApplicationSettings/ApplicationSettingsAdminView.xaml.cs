/*
 * Forwards mouse-wheel turns over the attributes grid to the scroll viewer that encloses this
 * settings control.
 */
namespace Telvatec.Syretia.Ui.InfraConvertWpf.Views.ApplicationSettings
{
    using System.Windows.Controls;
    using System.Windows.Input;

    public partial class ApplicationSettingsAdminView : UserControl
    {
        public ApplicationSettingsAdminView()
        {
            this.InitializeComponent();
        }

        private void AdditionalAttributesGrid_OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Delta is negative when the wheel turns toward the user, so subtracting it scrolls
            // down: a Delta of -120 adds 120 to the offset.
            this.ScrollViewer.ScrollToVerticalOffset(this.ScrollViewer.VerticalOffset - e.Delta);
        }
    }
}
