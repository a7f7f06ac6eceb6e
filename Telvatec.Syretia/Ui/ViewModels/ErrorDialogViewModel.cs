using System;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.Ui.SharedViewModels;
using Telvatec.Syretia.Ui.ViewModels.BaseClasses;
using Ninject;

namespace Telvatec.Syretia.Ui.ViewModels
{
    /// <summary>
    /// The dialog of an error: its message and, to copy for a report, the version of the program
    /// and the details of the exception.
    /// </summary>
    public class ErrorDialogViewModel : DialogViewModel
    {
        private ICommand _closeCommand;
        private ICommand _copyCommand;

        public ErrorDialogViewModel(Exception exception)
        {
            Exception = exception;
        }

        [Inject]
        public ILocalization Localizer { get; set; }

        public Exception Exception { get; }

        public override string DialogTitle => Localizer.GetLocalizedStringFromResource("UIResources", "Error");

        public string Message => Exception?.Message;

        public string Details => $"{Assembly.GetExecutingAssembly().GetName().Version}{Environment.NewLine}{Exception}";

        public ICommand CopyCommand => _copyCommand ??= new DirectCommand(_ => Clipboard.SetText(Details));

        public ICommand CloseCommand => _closeCommand ??= new DirectCommand(_ => CloseResultDialog(true));
    }
}
