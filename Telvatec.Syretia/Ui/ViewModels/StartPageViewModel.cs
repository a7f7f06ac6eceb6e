using System.Windows;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataClasses;
using Telvatec.Syretia.CrossCutting.Settings;
using Telvatec.Syretia.Logic.CadCommands.Contract;
using Telvatec.Syretia.Logic.Exporter.Contract;
using Telvatec.Syretia.Logic.LicenseChecker.Contract;
using Telvatec.Syretia.Logic.StartParameterProcessor.Contract;
using Telvatec.Syretia.Logic.ToleranceTableService.Contract;
using Telvatec.Syretia.Ui.ViewModels.BaseClasses;
using Ninject;

namespace Telvatec.Syretia.Ui.ViewModels;

/// <summary>
///     ViewModel that provides properties for quick start view
/// </summary>
public class StartPageViewModel : WorkspaceDocumentViewModel
{
    private string _currentCulture;
    /// <summary>
    /// The start page starts hidden.
    /// </summary>
    private Visibility _visibility = Visibility.Collapsed;

    /// <summary>
    ///     This initializes the ViewModel.
    /// </summary>
    public override void Initialize()
    {
        // The base initialization runs first. The pane title and culture code are set afterwards,
        // and again on each culture change.
        base.Initialize();
        UpdateLocalizedProperties();
    }

    /// <summary>
    /// Gets or sets the recent file list which should be displayed in the quickstart.
    /// </summary>
    [Inject]
    public RecentFilesViewModel RecentFileViewModel { get; set; }

    /// <summary>
    /// Gets or sets the workspace.
    /// </summary>
    [Inject]
    public Workspace Workspace { get; set; }

    /// <summary>
    /// Gets or sets the settings manager.
    /// </summary>
    [Inject]
    public ISettingsManager SettingsManager { get; set; }

        /// <summary>
        ///     Gets and sets the visibility for start page
        /// </summary>
        public Visibility Visible
    {
        get => _visibility;
        set => SetProperty(ref _visibility, value);
    }

    private void UpdateLocalizedProperties()
    {
        PaneTitle = Localizer.GetLocalizedStringFromResource("UIResources", "startPage");
        // This holds the two-letter ISO code, so both en-US and en-GB give "en".
        CurrentCulture = Localizer.CurrentCulture.TwoLetterISOLanguageName;
    }

    protected override void OnCultureChanged(object sender, CultureChangedEventArgs args)
    {
        UpdateLocalizedProperties();
    }

    /// <summary>
    ///     Gets or sets the current culture
    /// </summary>
    public string CurrentCulture
    {
        get => _currentCulture;
        set => SetProperty(ref _currentCulture, value);
    }
}
