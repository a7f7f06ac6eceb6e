/*
 * Serves as the main window's view model in WPF. It builds the project commands, holds the open
 * drawing documents and the active one, and answers the dialog requests of the dialog service with
 * message boxes and windows. Project work (new, open, save, close and templates) runs through
 * Commander.BeginRun, and every step that touches bound collections or windows goes through
 * OnUiThread. Published events drive most state changes: opening and closing a project toggle the
 * start page and the backup timer, unsaved-change events set HasUnsavedChanges, and document and
 * compare events open, close or pair documents. SaveProject, Save and CloseProject share the
 * project file path in _projectFilePath, which SetProjectFile also mirrors as a folder into
 * SettingsManager.ProjectPath.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.CrossCutting.Settings;
using Telvatec.Syretia.Data.DatabaseContext.Contract;
using Telvatec.Syretia.Logic;
using Telvatec.Syretia.Logic.Exporter.Contract;
using Telvatec.Syretia.Logic.Events;
using Telvatec.Syretia.Logic.StartParameterProcessor.Contract;
using Telvatec.Syretia.Ui.Interactivity.Contract;
using Telvatec.Syretia.Ui.Interactivity.DefaultPopupWindows;
using Telvatec.Syretia.Ui.SharedViewModels;
using Telvatec.Syretia.Ui.ViewModels.BaseClasses;
using Telvatec.Syretia.Ui.ViewModels.Events;
using Telvatec.Syretia.Ui.ViewModels.ProjectSettingsMenu;
using Ninject;
using Ninject.Parameters;
using Ninject.Syntax;

namespace Telvatec.Syretia.Ui.ViewModels
{
    /// <summary>
    /// The main window's view model: the open project and its commands, the drawings opened as
    /// documents, the tool panes, the comparison of two drawings and the dialogs that the dialog
    /// service raises. One instance serves the whole program.
    /// </summary>
    public class Workspace : ViewModel,
        ISubscriber<OpenProjectEvent>,
        ISubscriber<ProjectOpenedEvent>,
        ISubscriber<ProjectClosedEvent>,
        ISubscriber<ProjectSavedEvent>,
        ISubscriber<HasUnsavedChangesEvent>,
        ISubscriber<DocumentVersionOpenEvent>,
        ISubscriber<DocumentVersionCloseEvent>,
        ISubscriber<DocumentVersionDeletedEvent>,
        ISubscriber<StartCompareEvent>
    {
        /// <summary>
        /// Passed as both DefaultExt and the single Filter entry of the project file dialogs: open,
        /// save and the save prompt on close.
        /// </summary>
        private const string ProjectFileExtension = "icpx";
        /// <summary>
        /// Used the same way by the template dialogs of SaveAsTemplate and NewFromTemplate.
        /// </summary>
        private const string ProjectTemplateExtension = "icpt";

        /// <summary>
        /// Only SetActiveDocument writes it, so every change goes through SetProperty and publishes
        /// ActiveDocumentChangedEvent.
        /// </summary>
        private DocumentVersionViewModel _activeDocument;
        /// <summary>
        /// Backing field for StartParameters; the setter schedules WorkStartParameters whenever a
        /// non-null value arrives.
        /// </summary>
        private IStartParameterProcessor _startParameters;
        /// <summary>
        /// The path that a plain save writes to without asking. Null or empty means the project has
        /// no file, as after closing or after opening a template, so the next save or the save
        /// prompt on close asks for one.
        /// </summary>
        private string _projectFilePath;
        /// <summary>
        /// Set true by HasUnsavedChangesEvent and false after open, close and ProjectSavedEvent;
        /// CloseProject reads it to decide whether to prompt.
        /// </summary>
        private bool _hasUnsavedChanges;
        /// <summary>
        /// One timer serves the whole lifetime of this instance: ProjectOpenedEvent sets its
        /// interval and enables it, and ProjectClosedEvent stops it.
        /// </summary>
        private readonly DispatcherTimer _backupTimer = new DispatcherTimer();

        public Workspace()
        {
            NewProjectCommand = new DirectCommand(_ => NewProject());
            // The command parameter is passed straight through, so a bound file path skips the
            // file dialog.
            OpenProjectCommand = new DirectCommand(OpenProject);
            // The commands whose second delegate tests GetActiveProject are enabled only while a
            // project is open; the project events call CommandManager.InvalidateRequerySuggested
            // so that bound controls ask again.
            SaveProjectCommand = new DirectCommand(_ => SaveProject(false), _ => GetActiveProject() != null);
            SaveProjectAsCommand = new DirectCommand(_ => SaveProject(true), _ => GetActiveProject() != null);
            // The bool result of CloseProject is dropped here; its prompt and its save still run.
            CloseProjectCommand = new DirectCommand(_ => Commander.BeginRun(() => CloseProject()), _ => GetActiveProject() != null);
            // ConstructorArgument hands the open project to the dialog view model's constructor
            // parameter named project, which Ninject matches by name.
            ProjectSettingsCommand = new DirectCommand(_ => ShowDialog<ProjectSettingsMenuViewModel>(new ConstructorArgument("project", GetActiveProject())), _ => GetActiveProject() != null);
            ApplicationSettingsCommand = new DirectCommand(_ => ShowDialog<ApplicationSettingsMenuViewModel>());
            RecoveryCommand = new DirectCommand(_ => ShowDialog<RecoveryViewModel>());
            DiagnosisCommand = new DirectCommand(_ => ShowDialog<DiagnosisViewModel>());
            UiAccessCommand = new DirectCommand(_ => ShowDialog<UiAccessViewModel>());
            SaveAsTemplateCommand = new DirectCommand(_ => SaveAsTemplate(), _ => GetActiveProject() != null);
            NewFromTemplateCommand = new DirectCommand(_ => NewFromTemplate());
            // Each tick queues a backup named by the active project's title; with no project open,
            // the null-conditional passes a null title.
            _backupTimer.Tick += (_, __) => Commander.BeginRun(() => ProjectLogic.CreateBackup(GetActiveProject()?.Title));
        }

        #region Injections

        /// <summary>
        /// Property injection: these are still null inside the constructor and are set by Ninject
        /// afterwards, so the constructor only captures them in command delegates that run later.
        /// </summary>
        [Inject]
        public IResolutionRoot ResolutionRoot { get; set; }

        [Inject]
        public ILogging Logger { get; set; }

        [Inject]
        public ILocalization Localizer { get; set; }

        [Inject]
        public IDialogService DialogService { get; set; }

        [Inject]
        public ISettingsManager SettingsManager { get; set; }

        [Inject]
        public IProjectLogic ProjectLogic { get; set; }

        [Inject]
        public IViewModelFactory ViewModelFactory { get; set; }

        [Inject]
        public ITargetExporter TargetExporter { get; set; }

        /// <summary>
        /// Ninject fills the array with every bound WorkspaceToolViewModel; ListViewModel and
        /// CompareToolViewModel pick theirs out by type.
        /// </summary>
        [Inject]
        public WorkspaceToolViewModel[] ToolViewModels { get; set; }

        [Inject]
        public StartPageViewModel StartPage { get; set; }

        #endregion Injections

        #region Properties

        /// <summary>
        /// The drawings opened as documents.
        /// </summary>
        public ObservableCollection<DocumentVersionViewModel> Documents { get; } = new ObservableCollection<DocumentVersionViewModel>();

        public IEnumerable<WorkspaceToolViewModel> Tools => ToolViewModels;

        /// <summary>
        /// Evaluated anew on each read; First throws InvalidOperationException if no tool of this
        /// type was injected.
        /// </summary>
        public CharacteristicListViewModel ListViewModel => ToolViewModels.OfType<CharacteristicListViewModel>().First();

        public CompareToolViewModel CompareToolViewModel => ToolViewModels.OfType<CompareToolViewModel>().First();

        /// <summary>
        /// The setter goes through SetActiveDocument, so a binding that sets it also publishes
        /// ActiveDocumentChangedEvent.
        /// </summary>
        public DocumentVersionViewModel ActiveDocument
        {
            get => _activeDocument;
            set => SetActiveDocument(value);
        }

        public bool HasUnsavedChanges
        {
            get => _hasUnsavedChanges;
            private set => SetProperty(ref _hasUnsavedChanges, value);
        }

        /// <summary>
        /// The folder that the project dialogs start in: the one of the settings, or a folder
        /// named after the localized word for projects in the documents of the user.
        /// </summary>
        public string DefaultProjectFolder
        {
            get
            {
                // An empty setting gives the documents folder joined with the localized folder
                // name; the folder is only named here, not created.
                var folder = SettingsManager.Settings.DefaultProjectFolder.Value;
                return string.IsNullOrEmpty(folder)
                    ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), Localizer.GetLocalizedStringFromResource("UIResources", "ProjectFolderName"))
                    : folder;
            }
            // Writes the settings value, so an empty string set here makes the getter fall back
            // again.
            set => SettingsManager.Settings.DefaultProjectFolder.Value = value;
        }

        /// <summary>
        /// The parameters of the command line. They are carried out once the main window runs.
        /// </summary>
        public IStartParameterProcessor StartParameters
        {
            get => _startParameters;
            set
            {
                _startParameters = value;
                if (value != null)
                {
                    // Queued at ApplicationIdle on the dispatcher of the thread that sets the
                    // property, so the parameters run only after pending work of higher priority,
                    // such as input and rendering, is done.
                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => Commander.BeginRun(WorkStartParameters)), DispatcherPriority.ApplicationIdle);
                }
            }
        }

        public ICommand NewProjectCommand { get; }

        public ICommand OpenProjectCommand { get; }

        public ICommand SaveProjectCommand { get; }

        public ICommand SaveProjectAsCommand { get; }

        public ICommand CloseProjectCommand { get; }

        public ICommand ProjectSettingsCommand { get; }

        public ICommand ApplicationSettingsCommand { get; }

        public ICommand RecoveryCommand { get; }

        public ICommand DiagnosisCommand { get; }

        public ICommand UiAccessCommand { get; }

        public ICommand SaveAsTemplateCommand { get; }

        public ICommand NewFromTemplateCommand { get; }

        #endregion Properties

        #region Events

        /// <summary>
        /// Asks the main window to show and focus the tool pane of the content id.
        /// </summary>
        public event Action<object> FocusTool;

        /// <summary>
        /// Asks the main window to show the about dialog.
        /// </summary>
        public event EventHandler AboutRequested;

        #endregion Events

        /// <summary>
        /// The start page shows at start; ProjectOpenedEvent hides it and ProjectClosedEvent shows
        /// it again.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            StartPage.Visible = Visibility.Visible;
        }

        /// <summary>
        /// Reads the active project from ProjectLogic on each call; this class keeps no copy of it.
        /// </summary>
        public Project GetActiveProject() => ProjectLogic.GetActive();

        public void SetActiveDocument(DocumentVersionViewModel document)
        {
            // SetProperty returns false for an unchanged value, so setting the same document again
            // publishes nothing.
            if (!SetProperty(ref _activeDocument, document, nameof(ActiveDocument)))
            {
                return;
            }

            PublishEvent(new ActiveDocumentChangedEvent(document));
        }

        /// <summary>
        /// Only raises FocusTool with the id; with no subscriber, nothing happens.
        /// </summary>
        public void ShowTool(string contentId)
        {
            FocusTool?.Invoke(contentId);
        }

        #region Project commands

        private void NewProject()
        {
            // CloseProject may prompt and save. The new project dialog opens only if it returns
            // true, and it is opened back on the UI thread.
            Commander.BeginRun(() =>
            {
                if (!CloseProject())
                {
                    return;
                }

                OnUiThread(() => ShowDialog<NewProjectViewModel>());
            });
        }

        /// <summary>
        /// Opens the project file given as parameter, or the one picked in the file dialog.
        /// </summary>
        private void OpenProject(object parameter)
        {
            // A non-string or empty parameter falls through to the open dialog; a cancelled dialog
            // ends here with nothing changed.
            var filePath = parameter as string;
            if (string.IsNullOrEmpty(filePath))
            {
                var settings = new OpenFileDialogSettings
                {
                    CheckFileExists = true,
                    DefaultExt = ProjectFileExtension,
                    Filter = new[] { ProjectFileExtension },
                    InitialDirectory = DefaultProjectFolder
                };
                if (DialogService.ShowOpenFileDialog(settings) != true)
                {
                    return;
                }

                filePath = settings.FileName;
            }

            // false keeps the picked path as the project file; NewFromTemplate passes true
            // instead.
            Commander.BeginRun(() => OpenProject(filePath, false));
        }

        private void OpenProject(string filePath, bool clearSourcePath)
        {
            // The open project is closed first; if the user cancels its save prompt, nothing is
            // opened.
            if (!CloseProject())
            {
                return;
            }

            try
            {
                // A null result from Open leaves the file path and the flag as CloseProject left
                // them.
                if (ProjectLogic.Open(filePath) == null)
                {
                    return;
                }

                // With clearSourcePath, as for a template, the project gets no file, so its first
                // save asks for one instead of writing over the template. The template is also
                // kept off the recent files.
                SetProjectFile(clearSourcePath ? null : filePath);
                HasUnsavedChanges = false;
                if (!clearSourcePath)
                {
                    OnUiThread(() => StartPage.RecentFileViewModel.AddToMruList(filePath));
                }
            }
            catch (Exception ex)
            {
                // Errors are shown in the exception dialog and not rethrown.
                DialogService.ShowExceptionDialog(ex);
            }
        }

        /// <summary>
        /// Saves the project to its file; a project without one, or save as, asks for the file.
        /// </summary>
        private void SaveProject(bool saveAs)
        {
            var project = GetActiveProject();
            if (project == null)
            {
                return;
            }

            var filePath = _projectFilePath;
            // For example, Save on a project opened from b.icpx in folder a writes straight back
            // there. Save As on it opens the dialog in folder a with b.icpx filled in. A project
            // without a file opens the dialog in DefaultProjectFolder, named after its title.
            if (saveAs || string.IsNullOrEmpty(filePath))
            {
                var settings = new SaveFileDialogSettings
                {
                    AddExtension = true,
                    DefaultExt = ProjectFileExtension,
                    Filter = new[] { ProjectFileExtension },
                    InitialDirectory = string.IsNullOrEmpty(filePath) ? DefaultProjectFolder : Path.GetDirectoryName(filePath),
                    FileName = string.IsNullOrEmpty(filePath) ? project.Title : Path.GetFileName(filePath)
                };
                // Any result but true, null included, cancels the save.
                if (DialogService.ShowSaveFileDialog(settings, true) != true)
                {
                    return;
                }

                filePath = settings.FileName;
            }

            // The dialog runs on the calling thread before the save is queued, and the chosen path
            // is captured so that later changes to _projectFilePath do not touch this save.
            Commander.BeginRun(() => Save(project, filePath));
        }

        /// <summary>
        /// Saves the project, then exports the targets of the start parameters or of the export-on-save settings.
        /// </summary>
        private bool Save(Project project, string filePath, bool calledFromProjectClose = false)
        {
            try
            {
                // The file is written first, and SetProjectFile records the path only if that
                // succeeds, so a failed write keeps the previous path.
                ProjectLogic.Save(project, filePath);
                SetProjectFile(filePath);
                // The last argument tells the exporter whether the save comes from closing the
                // project.
                TargetExporter.Export(project, null, false, calledFromProjectClose);
                // The recent-files list is shown by the start page, so the add runs on the UI
                // thread.
                OnUiThread(() => StartPage.RecentFileViewModel.AddToMruList(filePath));
                return true;
            }
            catch (Exception ex)
            {
                DialogService.ShowExceptionDialog(ex);
                return false;
            }
        }

        /// <summary>
        /// Closes the open project; unsaved changes are saved first if the user wants to. Returns
        /// false when the project stays open.
        /// </summary>
        private bool CloseProject()
        {
            // With no project there is nothing to close, and callers go on.
            var project = GetActiveProject();
            if (project == null)
            {
                return true;
            }

            if (HasUnsavedChanges)
            {
                var confirmation = DialogService.ShowConfirmation(
                    Localizer.GetLocalizedStringFromResource("UIResources", "SaveChangesDialogMessage", project.Title),
                    Localizer.GetLocalizedStringFromResource("UIResources", "SaveChangesDialogTitle"),
                    MessageBoxButtonEnum.YesNoColored,
                    MessageBoxImage.Question);
                // A null confirmation, or a null Confirmed, counts as cancel: the project stays
                // open and callers stop.
                if (confirmation?.Confirmed == null)
                {
                    return false;
                }

                // Confirmed false means No: the changes are dropped and the project closes without
                // saving.
                if (confirmation.Confirmed == true)
                {
                    var filePath = _projectFilePath;
                    // A project without a file asks for one, starting in the default folder with
                    // the title as name; cancelling keeps the project open.
                    if (string.IsNullOrEmpty(filePath))
                    {
                        var settings = new SaveFileDialogSettings
                        {
                            AddExtension = true,
                            DefaultExt = ProjectFileExtension,
                            Filter = new[] { ProjectFileExtension },
                            InitialDirectory = DefaultProjectFolder,
                            FileName = project.Title
                        };
                        if (DialogService.ShowSaveFileDialog(settings, true) != true)
                        {
                            return false;
                        }

                        filePath = settings.FileName;
                    }

                    // true marks this save as part of closing for the exporter. A failed save
                    // keeps the project open, so the changes are not dropped.
                    if (!Save(project, filePath, true))
                    {
                        return false;
                    }
                }
            }

            // Closing, clearing the file path and clearing the flag happen only once any wanted
            // save has succeeded.
            ProjectLogic.Close();
            SetProjectFile(null);
            HasUnsavedChanges = false;
            return true;
        }

        /// <summary>
        /// Carries out the start parameters and opens the drawing of the stamp to zoom to.
        /// </summary>
        private void WorkStartParameters()
        {
            try
            {
                // WorkParameter carries out the parameters and returns the result used below; the
                // active project is checked only after it has run.
                var parameter = StartParameters.WorkParameter();
                // The project file is recorded only when a path was given and a project is active
                // afterwards.
                if (!string.IsNullOrEmpty(StartParameters.ProjectFilePath) && GetActiveProject() != null)
                {
                    SetProjectFile(StartParameters.ProjectFilePath);
                    OnUiThread(() => StartPage.RecentFileViewModel.AddToMruList(StartParameters.ProjectFilePath));
                }

                // Guid.Empty means there is no stamp to zoom to.
                if (parameter == null || parameter.ZoomToStampResultDocumentVersionId == Guid.Empty)
                {
                    return;
                }

                // Searches the drawings of every inspection plan version of the active project,
                // and the first with a matching id wins.
                var documentVersion = GetActiveProject()?.InspectionPlanVersions
                    .SelectMany(i => i.DocumentVersions)
                    .FirstOrDefault(d => d.Id == parameter.ZoomToStampResultDocumentVersionId);
                if (documentVersion != null)
                {
                    // Opened on the UI thread because Documents is bound; the handle becomes the
                    // stamp to zoom to.
                    OnUiThread(() => OpenDocument(documentVersion, parameter.ZoomToStampResultHandle));
                }
            }
            catch (Exception ex)
            {
                // Failures are shown and not rethrown, since this runs as queued work at start.
                DialogService.ShowExceptionDialog(ex);
            }
        }

        /// <summary>
        /// Keeps the project file that Save writes back to; the settings get its folder, which the
        /// export targets of export on save write into.
        /// </summary>
        private void SetProjectFile(string filePath)
        {
            _projectFilePath = filePath;
            // For example, p.icpx in folder a/b gives a ProjectPath of a/b; a null or empty path
            // clears it.
            SettingsManager.ProjectPath = string.IsNullOrEmpty(filePath) ? null : Path.GetDirectoryName(filePath);
        }

        /// <summary>
        /// Saves the open project as a template, without its drawings and characteristics, into a
        /// file picked in the templates folder of the settings.
        /// </summary>
        private void SaveAsTemplate()
        {
            var project = GetActiveProject();
            // Creates the templates folder if it is missing so that the dialog can start in it; an
            // existing folder is left as it is.
            Directory.CreateDirectory(SettingsManager.Settings.ProjectTemplatesPath.Value);
            var settings = new SaveFileDialogSettings
            {
                AddExtension = true,
                DefaultExt = ProjectTemplateExtension,
                Filter = new[] { ProjectTemplateExtension },
                InitialDirectory = SettingsManager.Settings.ProjectTemplatesPath.Value,
                FileName = project.Title
            };
            if (DialogService.ShowSaveFileDialog(settings, true) != true)
            {
                return;
            }

            // The captured settings already hold the FileName chosen in the dialog when the work
            // runs.
            Commander.BeginRun(() =>
            {
                try
                {
                    ProjectLogic.SaveAsTemplate(project, settings.FileName);
                }
                catch (Exception ex)
                {
                    DialogService.ShowExceptionDialog(ex);
                }
            });
        }

        /// <summary>
        /// Opens a template picked in the templates folder as a new project without a file, so
        /// that the first save asks for one.
        /// </summary>
        private void NewFromTemplate()
        {
            var settings = new OpenFileDialogSettings
            {
                CheckFileExists = true,
                DefaultExt = ProjectTemplateExtension,
                Filter = new[] { ProjectTemplateExtension },
                InitialDirectory = SettingsManager.Settings.ProjectTemplatesPath.Value
            };
            if (DialogService.ShowOpenFileDialog(settings) == true)
            {
                // true makes OpenProject keep no file path and leave the recent files alone.
                Commander.BeginRun(() => OpenProject(settings.FileName, true));
            }
        }

        private void ShowDialog<T>(params IParameter[] parameters) where T : IResultDialog
        {
            // Each call resolves a new dialog view model from Ninject, so the parameters reach its
            // constructor; after ShowCustomDialog returns, the view model is disposed if it
            // implements IDisposable.
            var dialog = ResolutionRoot.Get<T>(parameters);
            DialogService.ShowCustomDialog(dialog);
            (dialog as IDisposable)?.Dispose();
        }

        #endregion Project commands

        #region Documents

        /// <summary>
        /// Opens the drawing as a document, or activates it if it is open, and zooms to the stamp
        /// once its view is ready.
        /// </summary>
        private DocumentVersionViewModel OpenDocument(DocumentVersion documentVersion, Guid? zoomToStamp = null)
        {
            // Documents are matched by the id of their drawing version, so this method never adds
            // the same drawing twice.
            var document = Documents.FirstOrDefault(d => d.DocumentVersion.Id == documentVersion.Id);
            if (document == null)
            {
                document = ResolutionRoot.Get<DocumentVersionViewModel>(new ConstructorArgument("documentVersion", documentVersion));
                // A new document gets the stamp through its image view model, to zoom to once its
                // view is ready. An open one gets a ZoomToStampEvent at once instead.
                document.CadImageViewModel.ZoomStampOnOpen = zoomToStamp;
                Documents.Add(document);
            }
            else if (zoomToStamp.HasValue)
            {
                PublishEvent(new ZoomToStampEvent(zoomToStamp.Value));
            }

            // The document becomes the active one in both cases.
            SetActiveDocument(document);
            return document;
        }

        private void CloseDocument(DocumentVersion documentVersion)
        {
            var document = Documents.FirstOrDefault(d => d.DocumentVersion.Id == documentVersion.Id);
            if (document == null)
            {
                return;
            }

            // Closing either side of a comparison ends the whole comparison, so the remaining
            // document loses its counterpart too.
            if (document.IsComparing)
            {
                StopCompare();
            }

            Documents.Remove(document);
            // For example, closing the active one of three documents makes the last remaining one
            // active; closing the only one sets null.
            if (ActiveDocument == document)
            {
                SetActiveDocument(Documents.LastOrDefault());
            }

            // Disposed last, once it is neither in Documents nor active.
            document.Dispose();
        }

        /// <summary>
        /// Ends the comparison of the two drawings.
        /// </summary>
        public void StopCompare()
        {
            // Pairs are found by IsComparing, so with no comparison running only the compare tool
            // is stopped.
            foreach (var document in Documents.Where(d => d.IsComparing))
            {
                document.IsComparing = false;
                document.IsSynced = false;
                document.CounterpartDocumentVersion = null;
            }

            CompareToolViewModel.Stop();
        }

        #endregion Documents

        #region Event handlers

        public void OnEventHandler(OpenProjectEvent e)
        {
            // ClearSourcePath of the event chooses between opening a project file and opening it
            // without a file, as for templates.
            Commander.BeginRun(() => OpenProject(e.ProjectFilename, e.ClearSourcePath));
        }

        public void OnEventHandler(ProjectOpenedEvent e)
        {
            OnUiThread(() =>
            {
                StartPage.Visible = Visibility.Collapsed;
                CommandManager.InvalidateRequerySuggested();
                // Backups of the working copy, for the recovery dialog, while the project is open.
                _backupTimer.Interval = TimeSpan.FromMinutes((int)SettingsManager.Settings.ProjectBackupInterval);
                _backupTimer.IsEnabled = (bool)SettingsManager.Settings.ProjectBackupEnabled;
            });
        }

        public void OnEventHandler(ProjectClosedEvent e)
        {
            OnUiThread(() =>
            {
                // Backups stop first, and the comparison ends before the documents go, so no
                // removed document keeps a counterpart.
                _backupTimer.Stop();
                StopCompare();
                SetActiveDocument(null);
                // ToList copies the collection, because removing from Documents while enumerating
                // it would throw.
                foreach (var document in Documents.ToList())
                {
                    Documents.Remove(document);
                    document.Dispose();
                }

                StartPage.Visible = Visibility.Visible;
                CommandManager.InvalidateRequerySuggested();
            });
        }

        public void OnEventHandler(ProjectSavedEvent e)
        {
            HasUnsavedChanges = false;
        }

        public void OnEventHandler(HasUnsavedChangesEvent e)
        {
            HasUnsavedChanges = true;
        }

        public void OnEventHandler(DocumentVersionOpenEvent e)
        {
            // Events may arrive off the UI thread, so the bound Documents collection changes only
            // through OnUiThread.
            OnUiThread(() => OpenDocument(e.DocumentVersion));
        }

        public void OnEventHandler(DocumentVersionCloseEvent e)
        {
            OnUiThread(() => CloseDocument(e.DocumentVersion));
        }

        public void OnEventHandler(DocumentVersionDeletedEvent e)
        {
            // A deleted drawing is closed like a closed one; if it is not open, nothing happens.
            OnUiThread(() => CloseDocument(e.DeletedDocumentVersion));
        }

        /// <summary>
        /// Opens both drawings, the target as the active one, and shows the comparison.
        /// </summary>
        public void OnEventHandler(StartCompareEvent e)
        {
            OnUiThread(() =>
            {
                // Any running comparison ends first, so only one pair compares at a time.
                StopCompare();
                var source = OpenDocument(e.Source);
                // OpenDocument activates each document it opens, so the target, opened second,
                // ends up as the active document.
                var target = OpenDocument(e.Target);
                // Each side points at the other; StopCompare clears both links.
                source.CounterpartDocumentVersion = target;
                target.CounterpartDocumentVersion = source;
                source.IsComparing = true;
                target.IsComparing = true;
                CompareToolViewModel.Start(source, target);
                // Brings the compare pane forward through FocusTool.
                ShowTool(CompareToolViewModel.ContentId);
            });
        }

        #endregion Event handlers

        #region Dialogs raised by the dialog service

        public void RaiseAbout()
        {
            AboutRequested?.Invoke(this, EventArgs.Empty);
        }

        public void RaiseException(Exception exception)
        {
            // The exception becomes an error dialog view model shown in a dialog window, with no
            // callbacks.
            RaiseConfirmation(ViewModelFactory.CreateErrorDialogViewModel(exception), null, null);
        }

        /// <summary>
        /// Asks a question in a message box. Confirmed is true for yes or ok, false for no or
        /// cancel and null when the box is closed otherwise.
        /// </summary>
        public IConfirmation RaiseConfirmation(object content, string title, MessageBoxButtonEnum messageBoxButton, MessageBoxImage messageBoxImage,
            string yesButtonText, string noButtonText, string abortButtonText)
        {
            var result = ShowMessageBox(content, title, messageBoxButton, messageBoxImage);
            // OK and Yes give true, and No gives false. Cancel gives null for an Ok box and false
            // otherwise. Any other result, such as None, gives null.
            return new DialogResultHandle(result switch
            {
                MessageBoxResult.OK => true,
                MessageBoxResult.Yes => true,
                MessageBoxResult.No => false,
                MessageBoxResult.Cancel => messageBoxButton == MessageBoxButtonEnum.Ok ? (bool?)null : false,
                _ => null
            });
        }

        /// <summary>
        /// Shows the dialog view model in a dialog window owned by the main window and calls back
        /// with its result.
        /// </summary>
        public ICustomDialogConfirmation RaiseConfirmation(IResultDialog resultDialog, Action<ICustomDialogConfirmation> okCallback, Action<ICustomDialogConfirmation> cancelCallback)
        {
            // The owner is the active window of the application, or else the main window; with no
            // application, both are null and the window has no owner.
            var window = new CustomDialogWindow(resultDialog)
            {
                Owner = Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive) ?? Application.Current?.MainWindow
            };
            // ShowDialog blocks until the window closes; its nullable result becomes the handle's
            // answer.
            var handle = new DialogResultHandle(window.ShowDialog());
            // Only true calls okCallback; false and null both go to cancelCallback.
            if (handle.DialogResult == true)
            {
                okCallback?.Invoke(handle);
            }
            else
            {
                cancelCallback?.Invoke(handle);
            }

            return handle;
        }

        /// <summary>
        /// Tells the user something; nothing is shown while the "don't show again" setting is set.
        /// </summary>
        public INotification RaiseNotification(object content, string title, MessageBoxButtonEnum messageBoxButton, MessageBoxImage messageBoxImage,
            bool? dontShowAgainSetting, Action<INotification> callback)
        {
            var handle = new DialogResultHandle(null);
            // When the setting is true, nothing is shown and the callback gets a handle holding
            // null; null or false show the box.
            if (dontShowAgainSetting != true)
            {
                // Confirmed is true only for OK or Yes, and false for any other result.
                handle = new DialogResultHandle(ShowMessageBox(content, title, messageBoxButton, messageBoxImage) is MessageBoxResult.OK or MessageBoxResult.Yes);
            }

            callback?.Invoke(handle);
            return handle;
        }

        /// <summary>
        /// Shows the content in a small window above the main window that closes itself after the
        /// timeout in milliseconds.
        /// </summary>
        public IToastNotification RaiseToastNotification(object content, int timeout)
        {
            var window = new Window
            {
                Content = content,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStyle = WindowStyle.ToolWindow,
                ResizeMode = ResizeMode.NoResize,
                ShowActivated = false,
                ShowInTaskbar = false,
                Owner = Application.Current?.MainWindow,
                WindowStartupLocation = Application.Current?.MainWindow != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen
            };
            // For example, a timeout of 3000 closes the window after about three seconds. The
            // timer stops itself on its first tick, so the window is closed once.
            var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(timeout) };
            timer.Tick += (_, __) =>
            {
                timer.Stop();
                window.Close();
            };
            window.Show();
            timer.Start();
            // The handle carries null, since a toast has no answer.
            return new DialogResultHandle(null);
        }

        private static MessageBoxResult ShowMessageBox(object content, string title, MessageBoxButtonEnum messageBoxButton, MessageBoxImage messageBoxImage)
        {
            // Maps the service's button choice to WPF buttons; any value not listed, such as Ok,
            // gives a single OK button.
            var button = messageBoxButton switch
            {
                MessageBoxButtonEnum.OkCancel => MessageBoxButton.OKCancel,
                MessageBoxButtonEnum.YesCancel => MessageBoxButton.OKCancel,
                MessageBoxButtonEnum.YesNoColored => MessageBoxButton.YesNo,
                _ => MessageBoxButton.OK
            };
            // With a main window the box is owned by it; without one it is shown unowned.
            var owner = Application.Current?.MainWindow;
            return owner != null
                ? MessageBox.Show(owner, content?.ToString(), title, button, messageBoxImage)
                : MessageBox.Show(content?.ToString(), title, button, messageBoxImage);
        }

        private static void OnUiThread(Action action)
        {
            // Runs inline when there is no application dispatcher or the caller is already on the
            // UI thread. Otherwise BeginInvoke queues the action and returns at once, so callers
            // must not expect it to have run.
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.BeginInvoke(action);
            }
        }

        /// <summary>
        /// The answer of a dialog as the dialog service hands it back.
        /// </summary>
        private class DialogResultHandle : IConfirmation, ICustomDialogConfirmation, INotification, IToastNotification
        {
            /// <summary>
            /// One handle type serves every dialog interface, so Confirmed and DialogResult always
            /// hold the same value.
            /// </summary>
            public DialogResultHandle(bool? result)
            {
                Confirmed = result;
            }

            public bool? Confirmed { get; }

            public bool? DialogResult => Confirmed;
        }

        #endregion Dialogs raised by the dialog service
    }
}
