using System;
using System.Windows;
using Telvatec.Syretia.Ui.Interactivity.Contract;

namespace Telvatec.Syretia.Ui.ViewModels.BaseClasses
{
    /// <summary>
    /// A view model shown as a dialog; it closes the dialog with <see cref="CloseResultDialog"/>.
    /// </summary>
    public abstract class DialogViewModel : ViewModel, IResultDialog
    {
        private double _width;
        private double _height;

        public abstract string DialogTitle { get; }

        public virtual Point TopLeft { get; set; }

        public double Width
        {
            get => _width;
            set => SetProperty(ref _width, value);
        }

        public double Height
        {
            get => _height;
            set => SetProperty(ref _height, value);
        }

        public event EventHandler<ResultDialogClosedEventArgs> ResultDialogClosedEvent;

        /// <summary>
        /// Closes the dialog: true for OK, false for cancel.
        /// </summary>
        protected void CloseResultDialog(bool result)
        {
            ResultDialogClosedEvent?.Invoke(this, new ResultDialogClosedEventArgs(result));
        }
    }
}
