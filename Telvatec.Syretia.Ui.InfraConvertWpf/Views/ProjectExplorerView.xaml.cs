using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telvatec.Syretia.Ui.ViewModels.Events;
using Telvatec.Syretia.Ui.ViewModels.ProjectExplorerViewModels;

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

        private void Document_OnMouseMove(object sender, MouseEventArgs e)
        {
            // Blocks until the drag ends; the dragged data is the document's view model.
            if (e.LeftButton == MouseButtonState.Pressed && sender is FrameworkElement { DataContext: DocumentViewModel document })
            {
                DragDrop.DoDragDrop((DependencyObject)sender, document, DragDropEffects.Link);
            }
        }

        /// <summary>
        /// The dragged document is the source and the one it is dropped on the target, under the
        /// rule of the compare dialog: only documents of the plan versions it offers.
        /// </summary>
        private void Document_OnDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetData(typeof(DocumentViewModel)) is DocumentViewModel source
                && sender is FrameworkElement { DataContext: DocumentViewModel target }
                && target.CanStartCompare
                && target.InspectionPlanVersionsForComparison.Any(i => i.Id == source.Document.InspectionPlanVersionId))
            {
                (DataContext as ProjectExplorerViewModel)?.CompareWithDocumentCommand.Execute(new StartCompareEvent(source.Document, target.Document));
            }
        }
    }
}
