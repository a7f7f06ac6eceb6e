using System;
using System.Windows;

namespace Telvatec.Syretia.Ui.Interactivity.Contract
{
    /// <summary>
    /// Shows the file, folder and message dialogs of the program. Callable from any thread.
    /// </summary>
    public interface IDialogService
    {
        /// <summary>
        /// Shows the view model as a modal dialog and returns its result.
        /// </summary>
        bool? ShowDialog(IResultDialog dataContext, Action<ICustomDialogConfirmation> callback = null);

        /// <summary>
        /// Lets the user pick a folder; on success the settings hold the chosen path.
        /// </summary>
        bool? ShowFolderBrowserDialog(FolderBrowserDialogSettings settings);

        /// <summary>
        /// Lets the user pick files to open; on success the settings hold the chosen names.
        /// </summary>
        bool? ShowOpenFileDialog(OpenFileDialogSettings settings);

        /// <summary>
        /// Lets the user pick a file to save to; on success the settings hold the chosen name.
        /// </summary>
        bool? ShowSaveFileDialog(SaveFileDialogSettings settings, bool ownerIsMainWindow = false);

        /// <summary>
        /// Shows a message without waiting for the user.
        /// </summary>
        void ShowInfoDialog(MessageBoxSettings settings);

        /// <summary>
        /// Logs the exception and shows it to the user.
        /// </summary>
        void ShowExceptionDialog(Exception exception);

        void ShowAboutDialog();

        INotification ShowNotification(object content, string title, MessageBoxButtonEnum messageBoxButton = MessageBoxButtonEnum.Ok,
            MessageBoxImage messageBoxImage = MessageBoxImage.None, bool? dontShowAgainSetting = null,
            Action<INotification> callback = null);

        /// <summary>
        /// Asks the user; the answer is in <see cref="IConfirmation.Confirmed"/>. The button texts
        /// replace the default ones when given.
        /// </summary>
        IConfirmation ShowConfirmation(object content, string title, MessageBoxButtonEnum messageBoxButton = MessageBoxButtonEnum.Ok,
            MessageBoxImage messageBoxImage = MessageBoxImage.None, string yesButtonText = null, string noButtonText = null,
            string abortButtonText = null);

        /// <summary>
        /// Shows the view model as a modal dialog; the callbacks run when it is closed with OK or
        /// with cancel.
        /// </summary>
        ICustomDialogConfirmation ShowCustomDialog(IResultDialog resultDialog, Action<ICustomDialogConfirmation> okCallback = null,
            Action<ICustomDialogConfirmation> cancelCallback = null);
    }
}
