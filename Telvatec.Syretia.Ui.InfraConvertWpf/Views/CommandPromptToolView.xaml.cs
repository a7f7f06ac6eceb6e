/*
 * Code-behind for a user control whose only work is loading its XAML.
 */
using System.Windows.Controls;

namespace Telvatec.Syretia.Ui.InfraConvertWpf.Views
{
    /// <summary>
    /// Interaction logic for CommandPromptToolView.xaml
    /// </summary>
    public partial class CommandPromptToolView : UserControl
    {
        public CommandPromptToolView()
        {
            // Creates the content and named elements from the XAML.
            this.InitializeComponent();
        }
    }
}
