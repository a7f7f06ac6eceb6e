/*
 * Trigger action that opens the about window modally, owned by the application's main window when
 * an application exists.
 */
using System.Windows;
using System.Windows.Interactivity;
using Telvatec.Syretia.Ui.InfraConvertWpf.Views;

namespace Telvatec.Syretia.Ui.InfraConvertWpf;

public class AboutWindowAction : TriggerAction<FrameworkElement>
{
	protected override void Invoke(object parameter)
	{
		var window = new AboutWindow
		{
			Owner = Application.Current?.MainWindow,
		};
		window.ShowDialog();
	}
}
