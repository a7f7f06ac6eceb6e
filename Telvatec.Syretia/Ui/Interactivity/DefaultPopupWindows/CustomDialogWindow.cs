using System;
using System.Windows;
using Telvatec.Syretia.Ui.Interactivity.Contract;

namespace Telvatec.Syretia.Ui.Interactivity.DefaultPopupWindows
{
    /// <summary>
    /// A plain dialog window. Given a result dialog, it shows the view model as its content (the
    /// view comes from the DataTemplate of the view model's type), takes over its title, position
    /// and size, and closes with the view model's result.
    /// </summary>
    public class CustomDialogWindow : Window
    {
        private readonly IResultDialog _resultDialog;

        public CustomDialogWindow()
        {
            ShowInTaskbar = false;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        public CustomDialogWindow(IResultDialog resultDialog)
            : this()
        {
            _resultDialog = resultDialog;

            Content = resultDialog;
            DataContext = resultDialog;
            Title = resultDialog.DialogTitle;

            // A dialog without a size of its own fits its content.
            if (resultDialog.Width > 0 && resultDialog.Height > 0)
            {
                Width = resultDialog.Width;
                Height = resultDialog.Height;
            }
            else
            {
                SizeToContent = SizeToContent.WidthAndHeight;
            }

            // A dialog without a position opens in the middle of its owner.
            if (resultDialog.TopLeft != default(Point))
            {
                WindowStartupLocation = WindowStartupLocation.Manual;
                Left = resultDialog.TopLeft.X;
                Top = resultDialog.TopLeft.Y;
            }

            resultDialog.ResultDialogClosedEvent += OnResultDialogClosed;
        }

        private void OnResultDialogClosed(object sender, ResultDialogClosedEventArgs e)
        {
            DialogResult = e.Result;
        }

        /// <summary>
        /// Hands the last position and size back to the view model, so the dialog opens there again.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            if (_resultDialog != null)
            {
                _resultDialog.ResultDialogClosedEvent -= OnResultDialogClosed;
                _resultDialog.TopLeft = new Point(Left, Top);
                _resultDialog.Width = ActualWidth;
                _resultDialog.Height = ActualHeight;
            }

            base.OnClosed(e);
        }
    }
}
