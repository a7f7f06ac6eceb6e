using System.Windows;
using System.Windows.Controls;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.Ui.ViewModels.ProjectExplorerViewModels;

namespace Telvatec.Syretia.Ui.InfraConvertWpf.Views
{
    /// <summary>
    /// Interaction logic for SelectCompareDocumentVersionView.xaml
    /// </summary>
    public partial class SelectCompareDocumentVersionView : UserControl
    {
        public SelectCompareDocumentVersionView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// A TreeView's selection cannot be bound, so the chosen document is handed over here; a
        /// plan version clears the choice.
        /// </summary>
        private void TestPlanTree_OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            var vm = this.DataContext as SelectCompareDocumentVersionViewModel;
            if (vm != null)
            {
                vm.SelectedDocument = e.NewValue as DocumentVersion;
            }
        }
    }
}
