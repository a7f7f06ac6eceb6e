using System.Windows.Controls;

namespace Telvatec.Syretia.Ui.InfraConvertWpf.Views;

/// <summary>
/// The toolbar of the main window: project commands and the stamp tool, filter and layer popups,
/// which the main window closes on Escape.
/// </summary>
public partial class MainToolBar : UserControl
{
	public MainToolBar()
	{
		InitializeComponent();
	}
}
