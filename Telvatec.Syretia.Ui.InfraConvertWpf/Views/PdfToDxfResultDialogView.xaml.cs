using System.Windows;
using System.Windows.Controls;
using Telvatec.Syretia.Ui.ViewModels;

namespace Telvatec.Syretia.Ui.InfraConvertWpf.Views
{
    /// <summary>
    /// Interaction logic for PdfToDxfResultDialogView.xaml
    /// </summary>
    public partial class PdfToDxfResultDialogView : UserControl
    {
        /// <summary>
        /// The size of a page preview in the page list; the large preview is five times as big.
        /// </summary>
        private const double PreviewWidth = 200;

        private const double PreviewHeight = 280;

        public PdfToDxfResultDialogView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Has the dialog view model render the previews of all pages once the dialog is shown.
        /// </summary>
        private void PdfToDxfResultDialogView_OnLoaded(object sender, RoutedEventArgs e)
        {
            var vm = this.DataContext as PdfToDxfResultDialogViewModel;
            vm?.LoadPreviews(PreviewWidth, PreviewHeight);
        }

        /// <summary>
        /// Asks for the large preview of the page clicked in the list.
        /// </summary>
        private void PageList_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var vm = this.DataContext as PdfToDxfResultDialogViewModel;
            vm?.RequestHRPreviewImage(this.PageList.SelectedItem as ImportPage);
        }

        /// <summary>
        /// Selects all layers of the page, or none when all were selected.
        /// </summary>
        private void AllLayers_OnClick(object sender, RoutedEventArgs e)
        {
            var page = (ImportPage)((FrameworkElement)sender).DataContext;
            page.AllLayers = !page.AllLayers;
        }
    }
}
