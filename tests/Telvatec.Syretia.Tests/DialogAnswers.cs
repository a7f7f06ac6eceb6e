// Test helper: the user's side of the program's dialogs. An exception the program would show fails the test; a
// question gets the answer set in Answer; a file or folder dialog is cancelled.
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Windows;
using Telvatec.Syretia.Ui.Interactivity.Contract;

namespace Telvatec.Syretia.Tests
{
    public class DialogAnswers : IDialogService, IConfirmation, ICustomDialogConfirmation, INotification
    {
        public bool? Answer { get; set; } = true;

        public List<object> Shown { get; } = new List<object>();

        public bool? Confirmed => Answer;

        public bool? DialogResult => Answer;

        public void ShowExceptionDialog(Exception exception) => ExceptionDispatchInfo.Capture(exception).Throw();

        public bool? ShowDialog(IResultDialog dataContext, Action<ICustomDialogConfirmation> callback = null) => ShowCustomDialog(dataContext, callback).DialogResult;

        public bool? ShowFolderBrowserDialog(FolderBrowserDialogSettings settings) => false;

        public bool? ShowOpenFileDialog(OpenFileDialogSettings settings) => false;

        public bool? ShowSaveFileDialog(SaveFileDialogSettings settings, bool ownerIsMainWindow = false) => false;

        public void ShowInfoDialog(MessageBoxSettings settings) => Shown.Add(settings);

        public void ShowAboutDialog()
        {
        }

        public INotification ShowNotification(object content, string title, MessageBoxButtonEnum messageBoxButton = MessageBoxButtonEnum.Ok,
            MessageBoxImage messageBoxImage = MessageBoxImage.None, bool? dontShowAgainSetting = null, Action<INotification> callback = null)
        {
            Shown.Add(content);
            callback?.Invoke(this);
            return this;
        }

        public IConfirmation ShowConfirmation(object content, string title, MessageBoxButtonEnum messageBoxButton = MessageBoxButtonEnum.Ok,
            MessageBoxImage messageBoxImage = MessageBoxImage.None, string yesButtonText = null, string noButtonText = null, string abortButtonText = null)
        {
            Shown.Add(content);
            return this;
        }

        public ICustomDialogConfirmation ShowCustomDialog(IResultDialog resultDialog, Action<ICustomDialogConfirmation> okCallback = null,
            Action<ICustomDialogConfirmation> cancelCallback = null)
        {
            Shown.Add(resultDialog);
            (Answer == true ? okCallback : cancelCallback)?.Invoke(this);
            return this;
        }
    }
}
