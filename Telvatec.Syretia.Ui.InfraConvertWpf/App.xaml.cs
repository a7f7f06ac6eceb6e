/*
 * Handles two application-wide events: on exit the licence held through the IoC kernel is freed,
 * and any exception the UI dispatcher leaves unhandled is logged and shown in a modal error
 * dialog. Exceptions whose source is AvalonDock only get a warning.
 */
using System;
using System.Linq;
using System.Windows;

namespace Telvatec.Syretia.Ui.InfraConvertWpf;

public partial class App : Application
{
	public App()
	{
		DispatcherUnhandledException += App_DispatcherUnhandledException;
		Exit += OnExit;
		InitializeComponent();
	}

	private void OnExit(object sender, ExitEventArgs e)
	{
		Infrastructure.IocKernel.Get<Logic.LicenseChecker.Contract.ILicenseChecker>().FreeLicense();
	}

	private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
	{
		CrossCutting.Common.ILogging logger = null;
		try
		{
			logger = Infrastructure.IocKernel.GetWithConstructorArgument<CrossCutting.Common.ILogging>("className",
				"Telvatec.Syretia.Ui.InfraConvertWpf.App.xaml");

			if (e.Exception.Source == "AvalonDock")
			{
				// avalondock events somehow get unhandled, ignore
				e.Handled = true;
				logger.Warn("Unhandled Exception from AvalonDock ignored: {0}", e.Exception.Message);
				return;
			}

			var dlgModel = Infrastructure.IocKernel.Get<Ui.ViewModels.IViewModelFactory>()
				.CreateErrorDialogViewModel(e.Exception);

			var window = new Ui.Interactivity.DefaultPopupWindows.CustomDialogWindow()
			{
				Owner = Current.MainWindow,
				Content = new Ui.InfraConvertWpf.Views.ErrorResultDialogView(),
				DataContext = dlgModel,
				Title = dlgModel.DialogTitle,
				SizeToContent = SizeToContent.WidthAndHeight,
				ResizeMode = ResizeMode.NoResize,
			};

			// The dialog's view model raises this event when its result is chosen; closing the
			// window here ends the ShowDialog call below.
			dlgModel.ResultDialogClosedEvent += (_, args) => { window.Close(); };

			logger.Error(e.Exception, "Unhandled Exception caught");

			window.ShowDialog();
		}
		catch (Exception exception)
		{
			logger?.Error(exception);
		}

		// Marked handled also when the dialog could not be shown, so the dispatcher keeps running
		// instead of ending the program.
		e.Handled = true;
	}
}
