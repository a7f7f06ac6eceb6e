using System.Diagnostics;
using System.Reflection;
using System.Windows;
using WPFLocalizeExtension.Extensions;

namespace Telvatec.Syretia.Ui.InfraConvertWpf.Views;

/// <summary>
/// Shows product name, version and copyright of the program file; OK or Escape closes it.
/// </summary>
public partial class AboutWindow : Window
{
	private readonly FileVersionInfo _versionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);

	public AboutWindow()
	{
		InitializeComponent();
	}

	public string ProductName => _versionInfo.ProductName;

	public string Version => LocExtension.GetLocalizedValue<string>("Telvatec.Syretia.CrossCutting.Resources:UIResources:Version") + " " + _versionInfo.FileVersion;

	public string Copyright => _versionInfo.LegalCopyright;
}
