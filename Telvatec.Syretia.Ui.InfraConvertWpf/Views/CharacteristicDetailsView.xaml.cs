/*
 * Code-behind of a user control that does nothing beyond loading its XAML layout.
 */
using System.Windows.Controls;

namespace Telvatec.Syretia.Ui.InfraConvertWpf.Views
{
    /// <summary>
    /// Interaction logic for CharacteristicDetailsView.xaml
    /// </summary>
    public partial class CharacteristicDetailsView : UserControl
    {
        public CharacteristicDetailsView()
        {
            // Builds the elements declared in the XAML.
            this.InitializeComponent();
        }
    }
}
