/*
 * An info bar that takes one view model from the IoC container per instance; its clear button does
 * nothing more than close the log popup.
 */
using System.Windows;

using Telvatec.Syretia.Ui.ViewModels;
using Telvatec.Syretia.Ui.InfraConvertWpf.Properties;
using Telvatec.Syretia.Infrastructure;

using UC = System.Windows.Controls.UserControl;

namespace Telvatec.Syretia.Ui.InfraConvertWpf.Views;

/// <summary>
/// Interaktionslogik für MainInfoBar.xaml
/// </summary>
public partial class MainInfoBar : UC
{
    public MainInfoBarViewModel Model { get; } = IocKernel.Get<MainInfoBarViewModel>();

    public MainInfoBar()
    {
        InitializeComponent();
    }

    private void ClearButton_OnClick(object sender, RoutedEventArgs e)
    {
        LogPopup.IsOpen = false;
    }
}
