using Telvatec.Syretia.CrossCutting.Common;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;

namespace Telvatec.Syretia.Ui.InfraConvertWpf;

public partial class Splashscreen : Window
{
	private readonly ILocalization _localizer;

	public Splashscreen(ILocalization localization)
	{
		_localizer = localization;

		InitializeComponent();
	}

	public String Version
	{
		get
		{
			Version runningVersion = new Version(FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion);
			return $"Version {runningVersion.Major}";
		}
	}

	public Visibility DeVisible
	{
		get
		{
			// German text is shown only for a German UI culture; any other culture falls back to
			// English.
			if (_localizer.CurrentCulture.TwoLetterISOLanguageName == "de")
				return Visibility.Visible;
			else
				return Visibility.Collapsed;
		}
	}

	public Visibility EnVisible
	{
		get
		{
			// Always the opposite of DeVisible, so exactly one language block is visible.
			if (DeVisible == Visibility.Collapsed)
				return Visibility.Visible;
			else
				return Visibility.Collapsed;
		}
	}
}
