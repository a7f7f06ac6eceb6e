using System.Windows;
using System.Windows.Controls;
using Telvatec.Syretia.Ui.ViewModels;

namespace Telvatec.Syretia.Ui.InfraConvertWpf.Views
{
    /// <summary>
    /// Interaction logic for CadDocumentTreeView.xaml
    /// </summary>
    public partial class CadDocumentTreeView : UserControl
    {
        public CadDocumentTreeView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Hands the selected node to the tree view model, which then offers its details.
        /// </summary>
        private void CadTree_OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            var vm = this.DataContext as CadDocumentTreeViewModel;
            vm?.SelectNodeCommand.Execute(e.NewValue);
        }

        /// <summary>
        /// Has the tree view model load the children of the expanded node in place of its
        /// placeholder.
        /// </summary>
        private void CadTree_OnExpanded(object sender, RoutedEventArgs e)
        {
            var vm = this.DataContext as CadDocumentTreeViewModel;
            var item = e.OriginalSource as TreeViewItem;
            if (vm != null && item != null)
            {
                vm.ExpandNodeCommand.Execute(item.DataContext);
            }
        }
    }
}
