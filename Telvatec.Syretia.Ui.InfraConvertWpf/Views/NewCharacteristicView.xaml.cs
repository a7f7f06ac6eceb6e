/*
 * Loads the view and manages the input box caret: buttons insert their content at the caret, and
 * focusing the box moves the caret to the end.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Telvatec.Syretia.Ui.InfraConvertWpf.Views;

public partial class NewCharacteristicView
{
    public NewCharacteristicView()
    {
        InitializeComponent();
    }

    // handler to insert clicked symbol
    private void InsertSymbol(object sender, RoutedEventArgs args)
    {
        if (sender is Button button)
        {
            string contentText = button.Content.ToString();
            // The caret position is saved first because replacing Text resets it. For example,
            // caret 2 plus a one-character symbol leaves the caret at 3.
            int selectionStart = InputTextBox.CaretIndex;
            InputTextBox.Text = InputTextBox.Text.Insert(InputTextBox.CaretIndex, contentText);
            InputTextBox.CaretIndex = selectionStart + contentText.Length;
        }
    }

    private void InputTextBox_GotKeyboardFocus(object sender, RoutedEventArgs e)
    {
        // Background priority makes this run after pending focus and click handling, which would
        // otherwise place the caret again.
        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(
            delegate ()
            {
                InputTextBox.CaretIndex = InputTextBox.Text.Length;
            }));
    }
}
