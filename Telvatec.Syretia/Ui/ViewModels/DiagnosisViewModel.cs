/*
 * Drives a diagnostics dialog: it shows the logger's level as an index into a fixed list of level
 * names, offers a command that asks for a zip path and writes a diagnostic report there, and
 * offers a command that opens a path through the shell. Its dependencies are Ninject property
 * injections, so they are null until the kernel fills them.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.Ui.ViewModels.BaseClasses;
using Telvatec.Syretia.Ui.Interactivity.Contract;
using Telvatec.Syretia.Ui.SharedViewModels;
using Ninject;

namespace Telvatec.Syretia.Ui.ViewModels;

public class DiagnosisViewModel : DialogViewModel
{
  [Inject]
  public ILocalization Localization { get; set; }

  [Inject]
  public IDialogService DialogService { get; set; }

  [Inject]
  public Diagnosis Diagnosis { get; set; }

  [Inject]
  public ILogging Logger { get; set; }

  public string[] LogLevels
  {
    get
    {
      // LogLevelIndex passes the selected position straight through as Logger.LoggingLevel, so the
      // order of these names must follow the logger's level numbering.
      return new string[] { "Trace", "Debug", "Info"};
    }
  }

  public int LogLevelIndex
  {
    get { return Logger.LoggingLevel; }
    set
    {
      Logger.LoggingLevel = value;
    }
  }

  public override string DialogTitle
  {
    get { return Localization.GetLocalizedStringFromResource("MainMenuItems", "Diagnosis"); }
  }

  /// <summary>
  /// Erstellung Error Report
  /// </summary>
  private ICommand _saveErrorCommand;

  public ICommand SaveErrorCommand
  {
    get { return _saveErrorCommand ??= new DirectCommand(SaveError); }
  }

  private void SaveError (object obj)
  {
    SaveFileDialogSettings settings;
    {
      // The "s" format contains colons, which are removed for the file name, so a time of 14:05:09
      // becomes 140509.
      settings = new SaveFileDialogSettings
      {
        Title = Localization.GetLocalizedStringFromResource("UIResources", "SaveError"),
        FileName = "DiagnosticReport_" + DateTime.Now.ToString ("s").Replace (":", string.Empty) + ".zip",
        CheckPathExists = true,
        DefaultExt = "zip",
        Filter = new [] { "zip" }
      };

      bool? confirmed = DialogService.ShowSaveFileDialog(settings, false);

      // Only an explicit false stops here; on confirmation the dialog service has already replaced
      // settings.FileName with the chosen path.
      if (confirmed == false)
        return;

      Mouse.OverrideCursor = Cursors.Wait;

      try
      {
        Diagnosis.WriteDiagnosticReport (settings.FileName);
      }
      catch (Exception e)
      {
        // A failed write is shown to the user rather than rethrown.
        MessageBox.Show ("Failed to save diagnostic report:\n\n" + e.Message, "Failed", MessageBoxButton.OK, MessageBoxImage.Error);
      }
      finally
      {
        Mouse.OverrideCursor = null;
        // Runs whether or not the write succeeded, so the cursor is always restored and the dialog
        // always closes with true.
        CloseResultDialog(true);
      }
    }
  }

  /// <summary>
  /// Open Folder
  /// </summary>
  public ICommand OpenFolderCommand { get; } = new DirectCommand(o =>
  {
    // Arguments that are not strings are ignored. Variables such as %TEMP% are expanded, and shell
    // execution opens a folder or file with its associated program.
    if (o is string filename)
    {
      Process.Start(new ProcessStartInfo(Environment.ExpandEnvironmentVariables(filename)) { UseShellExecute = true });
    }
  });
}
