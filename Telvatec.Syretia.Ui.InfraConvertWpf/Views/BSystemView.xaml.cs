/*
 * Code-behind whose only job is loading the view's XAML-defined content.
 */
namespace Telvatec.Syretia.Ui.InfraConvertWpf.Views;

public partial class BSystemView
{
    public BSystemView()
    {
        InitializeComponent();
    }
}
