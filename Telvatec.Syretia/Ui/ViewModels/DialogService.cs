/*
 * Implements the application's dialog service. It builds file and folder pickers from settings
 * objects and writes the chosen paths back into those same objects, so callers read results from
 * the instance they passed in. Filter strings are assembled from extension lists, with
 * descriptions taken from the Windows shell, the registry or a localized fallback. Notifications,
 * confirmations, toasts, the about box and exception dialogs are forwarded on the UI dispatcher to
 * the Workspace resolved from IocKernel. The obsolete methods map onto their newer counterparts.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.Infrastructure;
using Telvatec.Syretia.Ui.Interactivity.Contract;
using Telvatec.Syretia.Ui.Interactivity.DefaultPopupWindows;
using Microsoft.Win32;
using Ninject;

namespace Telvatec.Syretia.Ui.ViewModels;

public class DialogService : IDialogService
{
  /// <summary>
  /// With SHGFI_USEFILEATTRIBUTES, SHGetFileInfo works from the extension alone, without a file on
  /// disk. SHGFI_TYPENAME asks it to fill szTypeName.
  /// </summary>
  private const uint FILE_ATTRIBUTE_NORMAL = 0x80;
  private const uint SHGFI_USEFILEATTRIBUTES = 0x000000010;
  private const uint SHGFI_TYPENAME = 0x000000400;

  /// <summary>
  /// Mirrors the Win32 SHFILEINFO layout, with fixed in-line character buffers of 260 and 80.
  /// </summary>
  [StructLayout (LayoutKind.Sequential, CharSet = CharSet.Auto)]
  private struct SHFILEINFO
  {
    public IntPtr hIcon;            // out: icon
    public int iIcon;               // out: icon index
    public uint dwAttributes;       // out: SFGAO_flags
    [MarshalAs (UnmanagedType.ByValTStr, SizeConst = 260)]
    public string szDisplayName;
    [MarshalAs (UnmanagedType.ByValTStr, SizeConst = 80)]
    public string szTypeName;
  }

  [DllImport ("shell32", CharSet = CharSet.Unicode)]
  private static extern IntPtr SHGetFileInfo (string pszPath, uint dwFileAttributes, out SHFILEINFO psfi,
    uint cbFileInfo, uint flags);

  [Inject]
  public ILogging Logger { get; set; }

  
  [Inject]
  public ILocalization Localizer { get; set; }
  

  [Obsolete("Diese Funktion bitte nicht mehr benutzen. Verwende stattdessen ShowCustomDialog")]
  public bool? ShowDialog (IResultDialog dataContext, Action<ICustomDialogConfirmation> callback = null)
  {
    // Only the dialog result is returned. The callback is passed as the OK callback, and no cancel
    // callback is given.
    return ShowCustomDialog (dataContext, callback).DialogResult;
  }


  public bool? ShowFolderBrowserDialog (FolderBrowserDialogSettings settings)
  {
    FolderBrowser dlg = new ()
                        {
                          Title = settings.Description,
                          ForceFileSystem = true,
                          InputPath = settings.SelectedPath,
                          FileNameLabel = Localizer.GetLocalizedStringFromResource ("UIResources", "Folder")
                        };

    // The active custom dialog window, if there is one, becomes the owner so the browser opens
    // over it; otherwise the main window is used.
    var windows = Application.Current.Windows.OfType<CustomDialogWindow>()
                    .Where (x => x.IsActive)
                    .ToList();

    bool? result = dlg.ShowDialog (windows.FirstOrDefault() ?? Application.Current.MainWindow, false);

    // Cancel and a null result both give false, so this method never returns null.
    if (!result.HasValue || result.Value == false)
      return false;

    // Process folder browser dialog results
    settings.SelectedPath = dlg.ResultPath;

    return true;
  }


  public bool? ShowOpenFileDialog (OpenFileDialogSettings settings)
  {
    // Null settings return false without showing a dialog.
    if (settings == null)
      return false;

    // Dispatcher.Invoke runs the dialog on the UI thread and blocks the caller until it closes.
    return Application.Current.Dispatcher.Invoke(delegate
    {
      // An empty title falls back to the localized "Open" text.
      OpenFileDialog dlg = new ()
        {
          AddExtension = settings.AddExtension,
          CheckFileExists = settings.CheckFileExists,
          CheckPathExists = settings.CheckPathExists,
          DefaultExt = settings.DefaultExt,
          FileName = settings.FileName,
          Filter = CreateFilter (settings.Filter),
          FilterIndex = GetFilterIndex(settings.Filter, settings.SelectedExt),
          InitialDirectory = settings.InitialDirectory,
          Multiselect = settings.Multiselect,
          Title = settings.Title.IsNullOrEmpty() ? Localizer.GetLocalizedStringFromResource("MainMenuItems", "Open") :  settings.Title
        };

      bool? result = dlg.ShowDialog();

      // False or null is passed through, and settings stay unchanged.
      if (result != true)
        return result;

      // Process open file dialog box results
      settings.FileName = dlg.FileName;
      // FileNames holds every selected file when Multiselect is on.
      settings.FileNames = dlg.FileNames;

      return true;
    });
  }

  /// <summary>
  /// The 1-based index must follow GetAllFilter's order. With more than one extension, entry 1 is
  /// "all supported", so extensions {"lic","icpx"} with "icpx" selected give 1+2 = 3. A single
  /// {"zip"} with "zip" selected gives 1. An empty or unknown selection gives 1.
  /// </summary>
  private int GetFilterIndex(string[] extensions, string selected)
  {
    if (selected.IsNullOrEmpty())
      return 1;

    int indexExt = Array.IndexOf(extensions, selected);

    if (indexExt == -1)
      return 1;

    if (extensions.Length > 1)
      return indexExt + 2;

    return indexExt + 1;
  }

  private string CreateFilter (ICollection<string> extensions)
  {
    // The Filter property expects alternating description and pattern parts separated by "|". For
    // {"zip"} the result is "<description> (*.zip)|*.zip|<all files> (*.*)|*.*".
    return string.Join ("|", GetAllFilter (extensions));
  }

  private IEnumerable<string> GetAllFilter (ICollection<string> extensions)
  {

    if (extensions.Count > 1)
    {
      // The wildcards are joined with ";" so that one entry matches every listed extension; the
      // visible list uses ", ".
      string filterwildcards = string.Join (";", extensions.Select (f => "*." + f));
      string showOnly = string.Join (", ", extensions.Select (f => "*." + f));
      yield return Localizer.GetLocalizedStringFromResource ("UIResources", "AllSupportedFiles") + " (" + showOnly + ")|" + filterwildcards;
    }

    foreach (string f in extensions)
    {
      yield return GetDescription (f) + "|*." + f;
    }

    // Always appended last, so an empty extension list yields only the all-files entry.
    yield return Localizer.GetLocalizedStringFromResource("UIResources","AllFiles") + " (*.*)|*.*";
  }


  private string GetDescription (string extension)
  {
    switch (extension)
    {
      case "lic":
        // Only "lic" gets the "(*.lic)" suffix here. The icpt and icpx texts are used as they are,
        // and a null lookup becomes an empty string.
        return Localizer.GetLocalizedStringFromResource("UIResources","LicenseFiles") + " (*.lic)";
      case "icpt":
        return Localizer.GetLocalizedStringFromResource("UIResources","FileDialogInfraConvertProjectTemplate") ?? "";
      case "icpx":
        return Localizer.GetLocalizedStringFromResource("UIResources","FileDialogInfraConvertProject") ?? "";
      default:
        return GetDefaultDescription (extension) + " (*." + extension + ")";

    }
  }

  /// <summary>
  /// Tries the shell type name first, then the registry's ProgID default value, and finally the
  /// uppercased extension plus a localized placeholder. Any exception along the way falls through
  /// to the placeholder.
  /// </summary>
  private string GetDefaultDescription (string extension)
  {
    // Tries to get a File Type description from the operating system
    // Otherwise generate one
    try
    {
      string fileTypeDescription = GetFileTypeDescription ("." + extension);

      if (fileTypeDescription != null)
        return fileTypeDescription;

      // read registry: Software/Classes/.icpx - Default-Value --> file ext type class, e.g. "STEP Viewer.Document"
      string extFileClass = Registry.ClassesRoot.OpenSubKey ("." + extension)?.GetValue (null) as string;

      // extFileClass is the ProgID named by the extension key; the default value of that ProgID's
      // own key is used as the description.
      if (extFileClass is not null)
      {
        // read registry: Software/Classes/<file ext type class>.Document - Default-Value --> file description
        string desc = Registry.ClassesRoot.OpenSubKey (extFileClass)?.GetValue (null) as string;

        if (desc is not null)
          return desc;
      }
    }
    catch (Exception)
    {
      // Do nothing, go to default behavior
    }

    // For example, "step" becomes "STEP " followed by the placeholder text.
    return extension.ToUpper() + " " + Localizer.GetLocalizedStringFromResource("UIResources","FileFilterPlaceholder");
  }


  public static string? GetFileTypeDescription (string? fileNameOrExtension)
  {
    // A zero return means the call failed, and null is returned so the caller moves on to the
    // registry.
    if (IntPtr.Zero != SHGetFileInfo (fileNameOrExtension, FILE_ATTRIBUTE_NORMAL, out SHFILEINFO shfi, (uint)Marshal.SizeOf (typeof (SHFILEINFO)),
      SHGFI_TYPENAME | SHGFI_USEFILEATTRIBUTES))
    {
      return shfi.szTypeName;
    }

    return null;
  }

  public bool? ShowSaveFileDialog (SaveFileDialogSettings settings, bool ownerIsMainWindow)
  {
    if (settings == null)
      return false;

    return Application.Current.Dispatcher.Invoke(delegate
    {
      SaveFileDialog dlg = new ()
        {
          AddExtension = settings.AddExtension,
          CheckFileExists = settings.CheckFileExists,
          CheckPathExists = settings.CheckPathExists,
          CreatePrompt = settings.CreatePrompt,
          DefaultExt = settings.DefaultExt,
          FileName = settings.FileName,
          Filter = CreateFilter (settings.Filter),
          FilterIndex = GetFilterIndex(settings.Filter, settings.SelectedExt),
          InitialDirectory = settings.InitialDirectory,
          OverwritePrompt = settings.OverwritePrompt,
          Title = settings.Title.IsNullOrEmpty() ? Localizer.GetLocalizedStringFromResource("MainMenuItems", "SaveAs") :  settings.Title
        };

      // With ownerIsMainWindow false, no owner window is passed to the dialog.
      bool? result = dlg.ShowDialog (ownerIsMainWindow ? Application.Current.MainWindow : null);

      // Process save file dialog box results
      if (result == true)
      {
        // Save document
        settings.FileName = dlg.FileName;
        settings.FileNames = dlg.FileNames;

        // allow write only file with extension
        if (settings.AddExtension && settings.Filter.Any (f => settings.FileName.EndsWith (f)) == false)
        {
          // When AddExtension is set and the name ends with none of the filter extensions,
          // DefaultExt is appended; with filter {"zip"}, "report" becomes "report.zip".
          settings.FileName += "." + settings.DefaultExt;
        }
      }

      // Any value other than true leaves settings as they were.
      return result;
    });
  }


  [Obsolete("Diese Funktion bitte nicht mehr benutzen. Verwende stattdessen ShowConfirmation")]
  public bool ShowYesNoDialog (MessageBoxSettings settings)
  {
    // Null settings give false, and only an explicit true confirmation gives true.
    return settings is { } && ShowConfirmation (settings.Message, settings.DialogTitle, MessageBoxButtonEnum.YesNoColored, settings.Icon).Confirmed == true;
  }


  [Obsolete ("Diese Funktion bitte nicht mehr benutzen. Verwende stattdessen ShowNotification")]
  public void ShowInfoDialog (MessageBoxSettings settings)
  {
    if (settings is null)
      return;
    // Newlines become tabs so that the message is logged on a single line.
    Logger.Info (settings.Message.Replace (Environment.NewLine, "\t"));

    // BeginInvoke queues the notification and returns at once. Without an application or
    // dispatcher nothing is shown, but the message is still logged.
    Application.Current?.Dispatcher?.BeginInvoke(new Action(() =>
      ShowNotification (settings.Message, settings.DialogTitle, MessageBoxButtonEnum.Ok, settings.Icon, settings.DontShowAgainSetting)));
  }

  public void ShowExceptionDialog (Exception exception)
  {
    // Logged before dispatching, so the error is recorded even if no dialog can be raised.
    Logger.Error (exception);

    Application.Current?.Dispatcher?.BeginInvoke(new Action(() => 
      IocKernel.Get<Workspace>().RaiseException (exception)));
  }


  public void ShowAboutDialog()
  {
    // Invoke waits until the Workspace has raised the about dialog.
    Application.Current?.Dispatcher?.Invoke(() => IocKernel.Get<Workspace>().RaiseAbout());
  }

  public IToastNotification ShowToastNotification (object content, int timeout)
  {
    // Returns null when there is no current application or dispatcher; the same applies to the
    // Show methods below.
    return Application.Current?.Dispatcher?.Invoke(() => IocKernel.Get<Workspace>().RaiseToastNotification (content, timeout));
  }

  public INotification ShowNotification (object content, string title, MessageBoxButtonEnum messageBoxButton = MessageBoxButtonEnum.Ok,
    MessageBoxImage messageBoxImage = MessageBoxImage.None, bool? dontShowAgainSetting = null,
    Action<INotification> callback = null)
  {
    return Application.Current?.Dispatcher?.Invoke(() => IocKernel.Get<Workspace>().RaiseNotification (content, title, messageBoxButton, messageBoxImage,
      dontShowAgainSetting, callback));
  }

  public IConfirmation ShowConfirmation (object content, string title, MessageBoxButtonEnum messageBoxButton = MessageBoxButtonEnum.Ok,
    MessageBoxImage messageBoxImage = MessageBoxImage.None, string yesButtonText = null, string noButtonText = null, string abortButtonText = null)
  {
    return Application.Current?.Dispatcher?.Invoke(() => IocKernel.Get<Workspace>().RaiseConfirmation (content, title, messageBoxButton, messageBoxImage,
      yesButtonText, noButtonText, abortButtonText));
  }

  public ICustomDialogConfirmation ShowCustomDialog (IResultDialog resultDialog, Action<ICustomDialogConfirmation> okCallback = null, Action<ICustomDialogConfirmation> cancelCallback = null)
  {
    return Application.Current?.Dispatcher?.Invoke(() =>
    {
      return IocKernel.Get<Workspace>().RaiseConfirmation (resultDialog, okCallback, cancelCallback);
    });
  }

}
