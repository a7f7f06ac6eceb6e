/*
 * Hosts a project viewer as a WPF user control whose public API opens and closes project files,
 * zooms, and reads or overrides stamp appearance, mostly by delegating to the ProjectViewModel
 * held in the control's XAML resources. Opening a project first claims a license from a
 * license-checker client. A refused claim leaves ProjectInfos null, and a status that turns
 * invalid later closes the open project. Stamp operations resolve a Guid by searching the
 * documents' characteristics for a matching stamp id or characteristic id; the single- and
 * multi-id set methods also accept document and inspection plan ids. View-model events are
 * re-raised as Guid or Rect events, two of them marshalled to the UI thread.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataClasses;
using Telvatec.Syretia.CrossCutting.DataClasses.ExportModel;
using Telvatec.Syretia.Logic.LicenseChecker;
using Telvatec.Syretia.Logic.LicenseChecker.Contract;
using Telvatec.Syretia.Logic.LicenseChecker.Contract.DataClasses;
using Telvatec.Syretia.Viewer.ViewModels;
using Telvatec.Syretia.Ui.SharedViewModels;
using Microsoft.Win32;
using Newtonsoft.Json;
using WPFLocalizeExtension.Engine;
using Localization = Telvatec.Syretia.CrossCutting.Common.Localization;
using TreeView = System.Windows.Controls.TreeView;
using UserControl = System.Windows.Controls.UserControl;

namespace Telvatec.Syretia.Viewer;

/// <summary>
/// Interaction logic for ICViewerControl.xaml
/// </summary>
public partial class ICViewerControl : UserControl, IDisposable
{
    /// <summary>
    /// Holds the model of the open project; null until a licensed open succeeds, and reset to null
    /// on close or a refused license.
    /// </summary>
    public static readonly DependencyProperty ProjectInfosProperty =
        DependencyProperty.Register(nameof(ProjectInfos), typeof(ProjectModel), typeof(ICViewerControl),
            new PropertyMetadata(null));

    public static readonly DependencyProperty DisplaySideBarProperty =
        DependencyProperty.Register(nameof(DisplaySideBar), typeof(bool), typeof(ICViewerControl),
            new UIPropertyMetadata(true));

    /// <summary>
    /// Defaults to 0.333 star, a proportional share measured against the other star-sized lengths
    /// it is laid out with.
    /// </summary>
    public static readonly DependencyProperty SideBarWidthProperty =
        DependencyProperty.Register(nameof(SideBarWidth), typeof(GridLength), typeof(ICViewerControl),
            new UIPropertyMetadata(new GridLength(0.333, GridUnitType.Star)));


    public static readonly DependencyProperty ShowAdditionalToolsProperty =
        DependencyProperty.Register(nameof(ShowAdditionalTools), typeof(bool), typeof(ICViewerControl),
            new UIPropertyMetadata(false));

    public static readonly DependencyProperty InnerBorderBrushProperty =
        DependencyProperty.Register(nameof(InnerBorderBrush), typeof(Brush), typeof(ICViewerControl),
            new UIPropertyMetadata(new SolidColorBrush(Colors.Silver)));

    public static readonly DependencyProperty InnerBorderThicknessProperty =
        DependencyProperty.Register(nameof(InnerBorderThickness), typeof(Thickness), typeof(ICViewerControl),
            new UIPropertyMetadata(new Thickness(1)));

    /// <summary>
    /// Starts as NotValid until the constructor's first contact with the license server replaces
    /// it.
    /// </summary>
    public static readonly DependencyProperty LicenseStatusProperty =
        DependencyProperty.Register(nameof(LicenseStatus), typeof(LicenseStatus), typeof(ICViewerControl),
            new UIPropertyMetadata(LicenseStatus.NotValid));

    private readonly ILicenseChecker _licenseChecker;

    /// <summary>
    /// Observable so that the constructor can react to later URL changes and pass the same value
    /// holder to the license checker.
    /// </summary>
    private readonly ObservableValue<string> _licenseServerUrl =
        new("https://localhost:6781/");

    private bool _disposed;

    public ICViewerControl()
    {
        // Adds the nativeBin folder beside this assembly to PATH so that native libraries placed
        // there can be found when loaded. This changes PATH for the whole process, once.
        var localPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly()
            .Location);
        var path = Environment.GetEnvironmentVariable("PATH");
        var add = ";" + localPath + "/nativeBin/";
        if (path == null || !path.Contains(add))
        {
            Environment.SetEnvironmentVariable("PATH", path + add);
        }
        // With this off, setting the dictionary culture through CurrentCulture leaves the thread's
        // own culture unchanged.
        LocalizeDictionary.Instance.SetCurrentThreadCulture = false;
        // Set before InitializeComponent, so the localization dictionary already holds a supported
        // culture when the XAML is loaded.
        CurrentCulture = CultureInfo.CurrentCulture;

        // Must run before any use of Project, because Project is looked up in the resources this
        // call creates from the XAML.
        InitializeComponent();

        OpenProjectCommand = new DirectCommand(_ => OpenProjectFileDialog());
        CloseProjectCommand = new DirectCommand(_ => CloseProject());

        Project.ActiveCharacteristicChanged += ProjectOnActiveCharacteristicChanged;
        Project.HoveredCharacteristicChanged += ProjectOnHoveredCharacteristicChanged;
        Project.ActiveDocumentChanged += ProjectOnActiveDocumentChanged;
        Project.CurrentViewChanged += ProjectOnCurrentViewChanged;

        Logger?.Info("ICViewerControl created");
        // Every later change of LicenseServerUrl makes the checker contact the new server and
        // refreshes LicenseStatus.
        _licenseServerUrl.OnValueChanged += (_, url) => InitLicenseStatus(url);
        _licenseChecker = new LicenseCheckerClient(Logger, _licenseServerUrl, LicenseMode.Check);
        // Both events share one handler, so a lost session is treated the same as any other status
        // change.
        _licenseChecker.StatusChanged += RefreshLicenseStatus;
        _licenseChecker.SessionDied += RefreshLicenseStatus;
        // First contact uses the initial URL value and replaces the NotValid default.
        InitLicenseStatus(_licenseServerUrl.Value);
    }

    /// <summary>
    /// Publishes the new status and, if the checker no longer reports a valid status, closes the
    /// project. The license is not freed here.
    /// </summary>
    private void RefreshLicenseStatus(object sender, LicenseStatus licenseStatus)
    {
        LicenseStatus = licenseStatus;
        if (!_licenseChecker.StatusValid)
        {
            Project?.Close();
        }
    }

    private void InitLicenseStatus(string url)
    {
        LicenseStatus = _licenseChecker.TryContactLicenseServer(url);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Guarded by _disposed so repeated calls do nothing. Only the explicit path disposes the
    /// project view model; the finalizer path just sets the flag.
    /// </summary>
    private void Dispose(bool disposing)
    {
        if (_disposed)
        {
            return;
        }

        Logger?.Trace("Disposing ICViewerControl");
        if (disposing)
        {
            Project.Dispose();
        }

        _disposed = true;
    }

    ~ICViewerControl()
    {
        // Do not re-create Dispose clean-up code here.
        // Calling Dispose(false) is optimal in terms of
        // readability and maintainability.
        Dispose(false);
    }

    /// <summary>
    /// Opens the file with delayed conversion and activates the first document of the last
    /// inspection plan version. It then awaits that document's loading task so the wait cursor
    /// stays until the document has loaded. If the license is refused, ProjectInfos is null and no
    /// document is activated. A failure to open or load is logged and resets the cursor.
    /// </summary>
    private async void OpenProjectFileDialog()
    {
        var fileDialog = new OpenFileDialog
        {
            CheckFileExists = true,
            CheckPathExists = true,
            Filter = "infra CONVERT Project file|*.icpx",
            Multiselect = false
        };
        if (fileDialog.ShowDialog() == true)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                // Opens with delayed conversion, so documents keep loading after this returns; the
                // await below on the document's task covers that remaining load.
                await OpenProjectAsync(fileDialog.FileName, true);
                if (ProjectInfos?
                        .InspectionPlanVersions
                        ?.LastOrDefault()?
                        .Documents
                        .FirstOrDefault()
                            is { } firstDoc)
                {
                    ActiveDocumentId = firstDoc.Id;
                    if (Project.DocumentLoadingTasks.TryGetValue(firstDoc.Id, out var task))
                    {
                        await task;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger?.Error(ex, nameof(OpenProjectFileDialog));
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }
    }

    #region Controls

    public ICommand OpenProjectCommand { get; }

    public ICommand CloseProjectCommand
    {
        get;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Claims a license before opening; if the claim is refused the project is left as it is and
    /// only ProjectInfos is cleared.
    /// </summary>
    public void OpenProject(string filename, bool delayedConversion = false)
    {
        Logger?.Info($"{nameof(OpenProject)}: {nameof(filename)}={filename}, " +
                     $"{nameof(delayedConversion)}={delayedConversion}");
        if (_licenseChecker.UseLicense())
        {
            Project?.Open(filename, delayedConversion, CurrentCulture);
            ProjectInfos = Project?.Project;
        }
        else
        {
            ProjectInfos = null;
        }
    }

    /// <summary>
    /// Same flow as OpenProject, but the license claim and the open are awaited. The OpenAsync call
    /// is made without a null check on Project.
    /// </summary>
    public async Task OpenProjectAsync(string filename, bool delayedConversion = false)
    {
        Logger?.Info($"{nameof(OpenProjectAsync)}: {nameof(filename)}={filename}, " +
                     $"{nameof(delayedConversion)}={delayedConversion}");
        if (await _licenseChecker.UseLicenseAsync())
        {
            await Project.OpenAsync(filename, delayedConversion, CurrentCulture);
            ProjectInfos = Project?.Project;
        }
        else
        {
            ProjectInfos = null;
        }
    }

    /// <summary>
    /// Closes first, then frees the license claimed by OpenProject or OpenProjectAsync, then clears
    /// ProjectInfos.
    /// </summary>
    public void CloseProject()
    {
        Logger?.Info(nameof(CloseProject));
        Project?.Close();
        _licenseChecker.FreeLicense();
        ProjectInfos = null;
    }

    /// <summary>
    ///     Zoom to the marking of one stamp.
    /// </summary>
    /// <param name="id">Either stamp or characteristic id</param>
    public void ZoomTo(Guid id)
    {
        Logger?.Info($"{nameof(ZoomTo)}: {nameof(id)}={id}");
        var vm = ViewModel4StampOrCharacteristicIdNoNullException(id);
        if (vm != null)
        {
            Project.ZoomTo(vm);
            return;
        }

        var docVm = ViewModel4DocumentId(id);
        if (docVm == null)
        {
            throw new ArgumentException($"No stamp or document with Id {id} was found.");
        }

        Project.ZoomTo(docVm);
    }

    public void ZoomTo(IEnumerable<Guid> stampIds)
    {
        // Materialised because the ids are enumerated once for the log line and again for each
        // stamp tested.
        var stampIdList = stampIds.ToList();
        Logger?.Info("ZoomTo: stampIds=" + string.Join(",", stampIdList));
        var stampViewModels = AllStamps?.Where(vm => stampIdList.Contains(vm.Id)).ToList();
        if (stampViewModels == null || !stampViewModels.Any())
        {
            throw new ArgumentException("No stamp with on of the given stampIds was found.");
        }

        // Only the first document in order that holds any matching stamp is zoomed. For example,
        // with stamp A on document 1 and stamp B on document 2, only A is zoomed and B is ignored.
        var doc = Project?.Documents?.FirstOrDefault(d =>
            d.Characteristics.Any(c => stampViewModels.Contains(c.Stamp)));
        if (doc == null)
        {
            throw new ArgumentException("No document was found to apply the zoom operation on.");
        }

        var zoomContent = doc.Characteristics
            .Where(c => stampViewModels.Contains(c.Stamp))
            .Select(c => c.Stamp);
        Project.ZoomTo(zoomContent);
    }

    private IEnumerable<CharacteristicViewModel>? AllCharacteristics => 
        Project.Documents.SelectMany(d => d.Characteristics);

    private IEnumerable<StampViewModel>? AllStamps => 
        Project.Documents.SelectMany(d => d.Characteristics).Select(c => c.Stamp);

    /// <summary>
    /// The bulk setters use these ids and resolve each one again through
    /// ViewModel4StampOrCharacteristicId.
    /// </summary>
    private IEnumerable<Guid> AllStampIds => AllStamps?.Select(s => s.Id);

    private InspectionPlanViewModel? ViewModel4InspectionPlanId(Guid guid) =>
        Project
            .InspectionPlanVersions
            .FirstOrDefault(i => i.Id.Equals(guid));

    private Document? ViewModel4DocumentId(Guid guid) =>
        Project
            .Documents
            .FirstOrDefault(d => d.Id.Equals(guid));

    /// <summary>
    /// Throws when no project is open, but returns null when no characteristic has a stamp id or
    /// characteristic id equal to the guid. The first match in document order wins.
    /// </summary>
    private StampViewModel? ViewModel4StampOrCharacteristicIdNoNullException(Guid guid)
    {
        if (Project?.Project == null)
        {
            throw new InvalidOperationException("No project open");
        }

        return Project
            .Documents
            ?.SelectMany(d => d.Characteristics)
            .FirstOrDefault(c => c.Stamp.Id.Equals(guid) || c.Characteristic.Id.Equals(guid))?.Stamp;
    }

    /// <summary>
    /// Turns a missing match into an ArgumentException; the Get methods below rely on this.
    /// </summary>
    private StampViewModel ViewModel4StampOrCharacteristicId(Guid guid) =>
        ViewModel4StampOrCharacteristicIdNoNullException(guid) ??
        throw new ArgumentException($"Stamp with id {guid} was not found.");

    /// <summary>
    /// Applies the action to the stamp of every characteristic in every document.
    /// </summary>
    private void SetStampsProperty(Action<StampViewModel> action)
    {
        foreach (var guid in AllStampIds)
        {
            action(ViewModel4StampOrCharacteristicId(guid));
        }
    }

    /// <summary>
    /// Ids are handled in order with no rollback. For example, with [known, unknown, known] the
    /// first id is applied, the second throws and the third is never reached.
    /// </summary>
    private void SetStampsProperty(IEnumerable<Guid> guids, Action<StampViewModel> action)
    {
        foreach (var guid in guids)
        {
            SetStampsProperty(guid, action);
        }
    }

    /// <summary>
    /// Resolution order is stamp or characteristic id, then document id, then inspection plan id;
    /// the first kind that matches wins. A document or plan id applies the action to every stamp
    /// below it. An id matching nothing throws ArgumentException.
    /// </summary>
    private void SetStampsProperty(Guid guid, Action<StampViewModel> action)
    {
        var vm = ViewModel4StampOrCharacteristicIdNoNullException(guid);
        if (vm != null)
        {
            action(vm);
            return;
        }

        var docVm = ViewModel4DocumentId(guid);
        if (docVm != null)
        {
            foreach (var characteristic in docVm.Characteristics)
            {
                action(characteristic.Stamp);
            }

            return;
        }

        var ipVm = ViewModel4InspectionPlanId(guid);
        if (ipVm != null)
        {
            foreach (var characteristicVm in ipVm.Documents.SelectMany(d => d.Characteristics))
            {
                action(characteristicVm.Stamp);
            }
        }
        else
        {
            throw new ArgumentException($"Id {guid} was not found.");
        }
    }

    /// <summary>
    ///     Sets visibility of all stamps
    /// </summary>
    public void SetStampsVisibility(bool visible)
    {
        SetStampsProperty(stampVm => stampVm.IsVisible = visible);
    }

    /// <summary>
    ///     Sets visibility of a single stamp
    /// </summary>
    /// <param name="guid">Either stamp or characteristic id.</param>
    public void SetStampsVisibility(Guid guid, bool visible)
    {
        SetStampsProperty(guid, stampVm => stampVm.IsVisible = visible);
    }

    /// <summary>
    ///     Sets visibility of multiple stamps if stamps exist.
    /// </summary>
    /// <param name="guids">Collection of both stamp and/or characteristic Ids.</param>
    public void SetStampsVisibility(IEnumerable<Guid> guids, bool visible)
    {
        SetStampsProperty(guids, stampVm => stampVm.IsVisible = visible);
    }

    /// <summary>
    /// Get's the visibility of a stamp.
    /// </summary>
    public bool GetStampVisibility(Guid guid) => ViewModel4StampOrCharacteristicId(guid).IsVisible;

    public void SetStampsHighlight(bool highlight)
    {
        SetStampsProperty(stampVm => stampVm.IsHighlighted = highlight);
    }

    public void SetStampsHighlight(Guid guid, bool highlight)
    {
        SetStampsProperty(guid, stampVm => stampVm.IsHighlighted = highlight);
    }

    public void SetStampsHighlight(IEnumerable<Guid> guids, bool highlight)
    {
        SetStampsProperty(guids, stampVm => stampVm.IsHighlighted = highlight);
    }

    /// <summary>
    /// Like the other Get methods, accepts only stamp or characteristic ids, not document or plan
    /// ids.
    /// </summary>
    public bool GetStampHighlight(Guid guid) => ViewModel4StampOrCharacteristicId(guid).IsHighlighted;

    public void SetStampSize(double radius)
    {
        SetStampsProperty(stampVm => stampVm.Radius = radius);
    }

    public void SetStampSize(Guid guid, double radius)
    {
        SetStampsProperty(guid, stampVm => stampVm.Radius = radius);
    }

    public void SetStampSize(IEnumerable<Guid> guids, double radius)
    {
        SetStampsProperty(guids, stampVm => stampVm.Radius = radius);
    }

    /// <summary>
    /// Returns the current Radius; ResetStampSize below restores it through each stamp's own
    /// ResetRadius.
    /// </summary>
    public double GetStampSize(Guid guid) => ViewModel4StampOrCharacteristicId(guid).Radius;

    public void ResetStampSize()
    {
        SetStampsProperty(stampVm => stampVm.ResetRadius());
    }

    public void SetStampColor(string color)
    {
        SetStampsProperty(stampVm => stampVm.OverrideColor = color);
    }

    public void SetStampColor(Guid guid, string color)
    {
        SetStampsProperty(guid, stampVm => stampVm.OverrideColor = color);
    }

    public void SetStampColor(IEnumerable<Guid> guids, string color)
    {
        SetStampsProperty(guids, stampVm => stampVm.OverrideColor = color);
    }

    /// <summary>
    /// Reads EffectiveStampColor rather than the OverrideColor written by the SetStampColor
    /// methods.
    /// </summary>
    public string GetStampColor(Guid guid) => ViewModel4StampOrCharacteristicId(guid).EffectiveStampColor;

    public void SetStampTextColor(string color)
    {
        SetStampsProperty(stampVm => stampVm.OverrideTextColor = color);
    }

    public void SetStampTextColor(Guid guid, string color)
    {
        SetStampsProperty(guid, stampVm => stampVm.OverrideTextColor = color);
    }

    public void SetStampTextColor(IEnumerable<Guid> guids, string color)
    {
        SetStampsProperty(guids, stampVm => stampVm.OverrideTextColor = color);
    }

    /// <summary>
    /// Reads EffectiveTextColor rather than the OverrideTextColor written by the setters above.
    /// </summary>
    public string GetStampTextColor(Guid guid) => ViewModel4StampOrCharacteristicId(guid).EffectiveTextColor;

    public void SetStampText(Guid guid, string text)
    {
        SetStampsProperty(guid, stampVm => stampVm.OverrideText = text);
    }

    public void SetStampText(IEnumerable<Guid> guids, string text)
    {
        SetStampsProperty(guids, stampVm => stampVm.OverrideText = text);
    }

    public void SetStampText(string text)
    {
        SetStampsProperty(stampVm => stampVm.OverrideText = text);
    }

    /// <summary>
    /// Reads Text, while the SetStampText methods write OverrideText.
    /// </summary>
    public string GetStampText(Guid stampId) => ViewModel4StampOrCharacteristicId(stampId).Text;
    public StampTemplateModel GetStampTemplate(Guid stampId) => ViewModel4StampOrCharacteristicId(stampId).StampTemplate;

    #endregion

    #region Event Handling

    /// <summary>
    /// Forwards a tree selection to the project view model, which activates the selected item
    /// whatever its type.
    /// </summary>
    private void TreeView_OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
    {
        if (e.NewValue != e.OldValue)
        {
            Project.Activate(e.NewValue);
        }
    }

    private void ProjectTree_OnPreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        // Marking the preview event handled stops the double click from being routed further to
        // the tree. Selections other than documents and characteristics are ignored.
        e.Handled = true;
        switch (ProjectTree.SelectedItem)
        {
            case Document doc:
                Project.ZoomTo(doc);
                break;
            case CharacteristicViewModel characteristic:
                Project.ZoomTo(characteristic);
                break;
        }
    }

    /// <summary>
    /// Keeps the tree selection in step with the active characteristic, then re-raises the change
    /// with the characteristic id, or null when nothing is active.
    /// </summary>
    private void ProjectOnActiveCharacteristicChanged(object sender, CharacteristicViewModel e)
    {
        var item = e == null ? null : ContainerOf(ProjectTree, e);
        if (item != null)
        {
            item.IsSelected = true;
        }

        ActiveCharacteristicChanged?.Invoke(this, e?.Characteristic.Id);
    }

    /// <summary>
    /// The tree item that shows the item, searched through the generated items below parent; null
    /// while its branch is collapsed and has no items yet.
    /// </summary>
    private static TreeViewItem? ContainerOf(ItemsControl parent, object item)
    {
        // Checks the direct children first, then searches depth-first through each child container
        // that has been generated.
        if (parent.ItemContainerGenerator.ContainerFromItem(item) is TreeViewItem container)
        {
            return container;
        }

        return parent.Items
            .Cast<object>()
            .Select(i => parent.ItemContainerGenerator.ContainerFromItem(i) as TreeViewItem)
            .Where(c => c != null)
            .Select(c => ContainerOf(c!, item))
            .FirstOrDefault(c => c != null);
    }

    private void ProjectOnHoveredCharacteristicChanged(object sender, CharacteristicViewModel e)
    {
        // Raised on whatever thread the view model uses, unlike the two handlers below.
        HoveredCharacteristicChanged?.Invoke(this, e?.Characteristic.Id);
    }

    private void ProjectOnActiveDocumentChanged(object sender, Document e)
    {
        // Raises directly on the UI thread; otherwise blocks until the dispatcher has run the
        // event.
        if (Dispatcher.CheckAccess())
        {
            ActiveDocumentChanged?.Invoke(this, e?.Id);
        }
        else
        {
            Dispatcher.Invoke(() => ActiveDocumentChanged?.Invoke(this, e?.Id));
        }
    }

    private void ProjectOnCurrentViewChanged(object sender, Rect e)
    {
        // Marshalled the same way as ActiveDocumentChanged, so subscribers always run on the UI
        // thread.
        if (Dispatcher.CheckAccess())
        {
            CurrentViewChanged?.Invoke(this, e);
        }
        else
        {
            Dispatcher.Invoke(() => CurrentViewChanged?.Invoke(this, e));
        }
    }

    public event EventHandler<Guid?>? ActiveCharacteristicChanged;
    public event EventHandler<Guid?>? HoveredCharacteristicChanged;
    public event EventHandler<Guid?>? ActiveDocumentChanged;
    public event EventHandler<Rect>? CurrentViewChanged;

    #endregion

    #region Properties

    /// <summary>
    /// Stored on the project view model: the getter returns null when there is no view model, and
    /// the setter assigns to it directly.
    /// </summary>
    public ILogging? Logger
    {
        get => Project?.Logger;
        set => Project.Logger = value;
    }

    public ProjectModel? ProjectInfos
    {
        get => (ProjectModel)GetValue(ProjectInfosProperty);
        private set => SetValue(ProjectInfosProperty, value);
    }

    /// <summary>
    /// Returns only the file name part of the open project's path.
    /// </summary>
    public string Filename => Path.GetFileName(Project.Filename);

    public bool DisplaySideBar
    {
        get => (bool)GetValue(DisplaySideBarProperty);
        set => SetValue(DisplaySideBarProperty, value);
    }

    public GridLength SideBarWidth
    {
        get => (GridLength)GetValue(SideBarWidthProperty);
        set => SetValue(SideBarWidthProperty, value);
    }

    public string LicenseServerUrl
    {
        get => _licenseServerUrl.Value;
        set => _licenseServerUrl.Value = value;
    }

    public bool ShowAdditionalTools
    {
        get => (bool)GetValue(ShowAdditionalToolsProperty);
        set => SetValue(ShowAdditionalToolsProperty, value);
    }

    public Brush InnerBorderBrush
    {
        get => (Brush)GetValue(InnerBorderBrushProperty);
        set => SetValue(InnerBorderBrushProperty, value);
    }

    public Thickness InnerBorderThickness
    {
        get => (Thickness)GetValue(InnerBorderThicknessProperty);
        set => SetValue(InnerBorderThicknessProperty, value);
    }

    public static ICollection<CultureInfo> SupportedCultures => Localization.SupportedCultures;

    public CultureInfo CurrentCulture
    {
        get => LocalizeDictionary.Instance.Culture;
        // A requested culture is mapped to one of the supported cultures before it is applied.
        set => LocalizeDictionary.Instance.Culture = Localization.SelectCulture(value, Localization.SupportedCultures);
    }

    public LicenseStatus LicenseStatus
    {
        get => (LicenseStatus)GetValue(LicenseStatusProperty);
        private set
        {
            // The license checker can raise status events off the UI thread. In that case the
            // value is queued with BeginInvoke, so a read made right after the set may still
            // return the old status.
            if (Dispatcher.CheckAccess())
            {
                SetValue(LicenseStatusProperty, value);
            }
            else
            {
                Dispatcher.BeginInvoke(new Action(() => { SetValue(LicenseStatusProperty, value); }));
            }
        }
    }


    /// <summary>
    /// Reads the file version resource of this assembly's file on each access.
    /// </summary>
    public string Version => FileVersionInfo
        .GetVersionInfo(Assembly.GetExecutingAssembly()
            .Location).FileVersion;


    /// <summary>
    /// Null if the XAML resource named Project is missing or is not a ProjectViewModel.
    /// </summary>
    private ProjectViewModel Project => Resources["Project"] as ProjectViewModel;

    public Guid ActiveDocumentId
    {
        // Throws rather than returning an empty Guid when no document is active.
        get => Project?.ActiveDocument?.Id ?? throw new InvalidOperationException("No document available");
        set
        {
            // Throws InvalidOperationException when there is no document list, and
            // ArgumentException when no document has the id.
            if (Project?.Documents == null)
            {
                throw new InvalidOperationException("No document available");
            }

            Project.ActiveDocument = Project.Documents.FirstOrDefault(d => d.Id == value) ??
                                     throw new ArgumentException("No document found for id.");
        }
    }

    public Guid? ActiveCharacteristicId
    {
        get
        {
            if (Project?.Project == null)
            {
                throw new InvalidOperationException("No project open");
            }

            return Project.ActiveCharacteristic?.Characteristic.Id;
        }
        set
        {
            if (Project?.Project == null)
            {
                throw new InvalidOperationException("No project open");
            }

            // Null clears the active characteristic. Unlike the stamp methods, only characteristic
            // ids match here, not stamp ids.
            if (value == null)
            {
                Project.ActiveCharacteristic = null;
                return;
            }

            Project.ActiveCharacteristic = Project
                                               .Documents
                                               .SelectMany(d => d.Characteristics)
                                               .FirstOrDefault(c => c.Characteristic.Id == value) ??
                                           throw new ArgumentException("No characteristic found for id.");
        }
    }

    public Rect CurrentView
    {
        // The visible area of the active document. Both the getter and the setter need an active
        // document.
        get => Project?.ActiveDocument?.ActiveView ?? throw new InvalidOperationException("No document active");
        set
        {
            if (Project?.ActiveDocument == null)
            {
                throw new InvalidOperationException("No document active");
            }

            Project.ActiveDocument.ActiveView = value;
        }
    }

    public string GetProjectJson()
    {
        // Requires both an open project in the view model and ProjectInfos, which is cleared on a
        // refused license or on close.
        if (Project?.Project == null || ProjectInfos == null)
        {
            throw new InvalidOperationException("No project open");
        }

        return JsonConvert.SerializeObject(ProjectInfos, Formatting.Indented);
    }

    /// <summary>
    /// Keyed by document id. OpenProjectFileDialog awaits an entry here to wait until the first
    /// document has loaded.
    /// </summary>
    public IReadOnlyDictionary<Guid, Task> DocumentLoadingTasks => Project.DocumentLoadingTasks;

    #endregion
}
