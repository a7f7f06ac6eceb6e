/*
 * Partial code-behind that only loads the control's XAML layout and adds no logic of its own.
 */
using System.Windows.Controls;

namespace Telvatec.Syretia.Ui.InfraConvertWpf.Views
{
    /// <summary>
    /// Interaction logic for CadTreeToolView.xaml
    /// </summary>
    public partial class CadTreeToolView : UserControl
    {
        public CadTreeToolView()
        {
            // Builds the elements defined in XAML; without this call the control stays empty.
            this.InitializeComponent();
        }
    }
}
