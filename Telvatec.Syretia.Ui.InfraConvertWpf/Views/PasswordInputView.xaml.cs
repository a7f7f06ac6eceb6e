using System.Windows;
using System.Windows.Controls;
using Telvatec.Syretia.Ui.ViewModels;

namespace Telvatec.Syretia.Ui.InfraConvertWpf.Views
{
    /// <summary>
    /// Interaction logic for PasswordInputView.xaml
    /// </summary>
    public partial class PasswordInputView : UserControl
    {
        public PasswordInputView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// A PasswordBox cannot be bound, so the password is handed over here; setting it closes
        /// the dialog.
        /// </summary>
        private void OkButton_OnClick(object sender, RoutedEventArgs e)
        {
            var vm = this.DataContext as PasswordInputViewModel;
            if (vm != null)
            {
                vm.Password = this.PasswordBox.Password;
            }
        }
    }
}
