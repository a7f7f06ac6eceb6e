using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataClasses;
using Telvatec.Syretia.CrossCutting.Settings;
using Telvatec.Syretia.Logic;
using Telvatec.Syretia.Ui.SharedViewModels;
using Telvatec.Syretia.Ui.ViewModels.BaseClasses;

namespace Telvatec.Syretia.Ui.ViewModels;

/// <summary>
/// Edits the access status of each UI element. Changes go to the logic only on Apply, Ok or Save.
/// </summary>
public class UiAccessViewModel : DialogViewModel
{
  private readonly ILocalization _localization;
  private readonly IUiAccessLogic _uiAccessLogic;
  private readonly ISettingsManager _settingsManager;
  private string _filterText = string.Empty;

  private ICollection<UiAccessInfo> _uiAccessInfos;

  private ICommand _clearFilterTextCommand;
  private ICommand _okCommand;
  private ICommand _applyCommand;
  private ICommand _cancelCommand;
  private ICommand _saveCommand;


  public UiAccessViewModel (ILocalization localization, IUiAccessLogic uiAccessLogic, ISettingsManager settingsManager)
  {
    _localization = localization;
    _uiAccessLogic = uiAccessLogic;
    _settingsManager = settingsManager;
    var defaultAccessInfos = Copy (uiAccessLogic.DefaultAccessInfos);

    if (_uiAccessLogic.IsDefinitionAvailable)
    {
      // The current infos are copied so that edits stay local until Apply.
      var currentInfos = Copy (_uiAccessLogic.UiAccessInfos);
      // Union keeps the first item found for each name, so current statuses take precedence over
      // the defaults. Elements that exist only in the defaults are added, and the result is sorted
      // by name.
      _uiAccessInfos = currentInfos.Union(defaultAccessInfos, new JustCompareNameEquality()).OrderBy(i => i.AffectedElementName).ToList();
    }
    else
    {
      // Without a definition, a copy of the defaults is edited.
      _uiAccessInfos = defaultAccessInfos;
    }
  }

  public override string DialogTitle
  {
    get { return _localization.GetLocalizedStringFromResource("MainMenuItems", "EditUiAccess"); }
  }

  /// <summary>
  ///   Eingabetext für Filterung
  /// </summary>
  public string FilterText
  {
    get { return _filterText; }
    set
    {
      SetProperty(ref _filterText, value);
      // FilteredAccessInfos has no backing field, so it has to be re-announced whenever FilterText
      // changes.
      OnPropertyChanged(nameof(FilteredAccessInfos));
    }
  }

  public ICommand ClearFilterTextCommand
  {
    get
    {
      return _clearFilterTextCommand ??= new DirectCommand(
        _ => { FilterText = string.Empty; });
    }
  }

  /// <summary>
  ///   Filterung nach eingegebenem Text
  /// </summary>
  public IEnumerable<UiAccessInfo> FilteredAccessInfos
  {
    // This is a case-insensitive substring match, so an empty filter matches every element. A list,
    // since the DataGrid edits its rows.
    get { return AccessInfos.Where(i => i.AffectedElementName.IndexOf(FilterText, StringComparison.OrdinalIgnoreCase) != -1).ToList(); }
  }

  public ICollection<UiAccessInfo> AccessInfos
  {
    get => _uiAccessInfos;
    set
    {
      SetProperty(ref _uiAccessInfos, value);
    }
  }

  /// <summary>
  ///   Ok
  /// </summary>
  public ICommand OkCommand
  {
    get { return _okCommand ??= new DirectCommand(ExecuteOk); }
  }

  /// <summary>
  ///   Anwenden Sichtbarkeitseinstellungen
  /// </summary>
  public ICommand ApplyCommand
  {
    get { return _applyCommand ??= new DirectCommand(ExecuteApply); }
  }

  /// <summary>
  ///   Abruch
  /// </summary>
  public ICommand CancelCommand
  {
    get { return _cancelCommand ??= new DirectCommand(ExecuteCancel); }
  }

  /// <summary>
  ///   Speichern aktueller Sichtbarkeitseinstellungen als Datei
  /// </summary>
  public ICommand SaveCommand
  {
    get { return _saveCommand ??= new DirectCommand(ExecuteSave); }
  }

  private void Apply()
  {
    // The logic receives a copy of this collection, so later edits in the dialog do not affect the
    // list it was given.
    _uiAccessLogic.UiAccessInfos = Copy (_uiAccessInfos);
  }

  private static List<UiAccessInfo> Copy (IEnumerable<UiAccessInfo> infos)
  {
    return infos.Select (info => new UiAccessInfo
    {
      AffectedElementName = info.AffectedElementName,
      AccessStatus = info.AccessStatus
    }).ToList();
  }

  /// <summary>
  ///   Ok Command ausführen
  /// </summary>
  private void ExecuteOk (object obj)
  {
    Apply();
    CloseResultDialog (true);
  }

  /// <summary>
  ///   Apply Command ausführen
  /// </summary>
  private void ExecuteApply (object obj)
  {
    Apply();
  }

  /// <summary>
  ///   Cancel Command ausführen
  /// </summary>
  private void ExecuteCancel (object obj)
  {
    CloseResultDialog (false);
  }

  /// <summary>
  ///   Save Command ausführen
  /// </summary>
  private void ExecuteSave (object obj)
  {
    // Applies first so that the saved file matches the settings currently in effect.
    Apply();
    string filePath = Path.Combine(_settingsManager.GetConfigDir(),"JsonData", "UiAccess.json");
    _uiAccessLogic.SaveCurrentUiAccess (filePath);
  }
}
