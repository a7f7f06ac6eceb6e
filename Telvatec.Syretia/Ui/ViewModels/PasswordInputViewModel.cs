/*
 * Backs a password prompt. Its title is a localized text, with the file path appended when one is
 * set. Assigning a changed password raises ResultDialogClosedEvent with true, while the cancel
 * command raises it with false. Position and size are simply held for the view.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.Ui.Interactivity.Contract;
using Telvatec.Syretia.Ui.SharedViewModels;
using Telvatec.Syretia.Ui.ViewModels.BaseClasses;
using Ninject;

namespace Telvatec.Syretia.Ui.ViewModels;

public class PasswordInputViewModel : ViewModel, IResultDialog
{
  [Inject]
  public ILocalization Localization { get; set; }
  
  public string DialogTitle
  {
    get
    {
      string title = Localization.GetLocalizedStringFromResource("UIResources", "InputPasswordDialogTitle");

      // The path is appended only when it is not empty.
      if (FilePath.IsNullOrEmpty() == false)
      {
        return title + " - " + FilePath;
      }

      return title;
    }
  }
  
  public string FilePath { get; set; }

  public Point TopLeft { get; set; }

  public double Width { get; set; }

  public double Height { get; set; }

  private string _password;

  public string Password
  {
    get => _password;
    set
    {
      // Setting the password is itself the confirmation, since there is no separate OK command;
      // the close event fires only when SetProperty returns true.
      if (SetProperty(ref _password, value))
      {
        ResultDialogClosedEvent?.Invoke(this, new ResultDialogClosedEventArgs(true));  
      }
    }
  }

  public event EventHandler<ResultDialogClosedEventArgs> ResultDialogClosedEvent;

  private ICommand _cancelCommand;
  public ICommand CancelCommand
  {
    get
    {
      return _cancelCommand ?? (_cancelCommand = new DirectCommand(Cancel));
    }
  }

  private void Cancel (object obj)
  {
    // Signals cancellation and leaves Password untouched.
    ResultDialogClosedEvent?.Invoke(this, new ResultDialogClosedEventArgs (false));
  }

}
