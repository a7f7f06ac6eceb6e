using System;
using System.Windows;

namespace Telvatec.Syretia.Ui.Interactivity.Contract
{
    /// <summary>
    /// A view model shown as a dialog. It closes the dialog by raising
    /// <see cref="ResultDialogClosedEvent"/> with its result.
    /// </summary>
    public interface IResultDialog
    {
        string DialogTitle { get; }

        /// <summary>
        /// The position of the dialog's upper left corner on the screen.
        /// </summary>
        Point TopLeft { get; set; }

        double Width { get; set; }

        double Height { get; set; }

        event EventHandler<ResultDialogClosedEventArgs> ResultDialogClosedEvent;
    }
}
