/*
 * Loads the dialog and sends Ctrl+C to the bound LicenseViewModel's key-to-clipboard command.
 */
using System.Windows.Input;
using Telvatec.Syretia.Ui.ViewModels;

namespace Telvatec.Syretia.Ui.InfraConvertWpf.Views;

public partial class LicenseDialog
{
    public LicenseDialog()
    {
        InitializeComponent();
    }
    
    private void UIElement_OnPreviewKeyDown(object sender, KeyEventArgs e)
    {
        // The keystroke is marked handled only when the view model is present, so other data
        // contexts keep normal copying.
        if (e.Key == Key.C && Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
        {
            if (DataContext is LicenseViewModel vm)
            {
                vm.KeyToClipboardCommand.Execute(null);
                e.Handled = true;
            }
        }
    }    
}
