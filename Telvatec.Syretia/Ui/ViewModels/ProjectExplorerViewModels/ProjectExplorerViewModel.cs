/*
 * Keeps a list of the active project's inspection plan versions for a WPF view and exposes the
 * commands that edit, remove, import into and export those versions and their documents. The
 * shared state is `_project` and `InspectionPlanVersions`. Project events swap `_project` through
 * the `Project` setter. Plan and document events rebuild the whole list from
 * `InspectionPlanLogic.Get`, each time creating fresh view models and expanding the last entry.
 * Each command receives the bound item as its parameter and checks `ProjectIsLoaded` and the
 * parameter's type before acting. Dialogs go through `DialogService`, view models come from
 * `ViewModelFactory`, and other parts of the program are told of opens, closes and progress
 * through `PublishEvent`.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Telvatec.Syretia.Cad.Contract;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.Data.IcpDataConverter.Contract;
using Telvatec.Syretia.Logic;
using Telvatec.Syretia.Logic.CadCommands.Contract;
using Telvatec.Syretia.Logic.DataClasses;
using Telvatec.Syretia.Logic.Events;
using Telvatec.Syretia.Logic.Exporter.Contract;
using Telvatec.Syretia.Logic.LicenseChecker.Contract;
using Telvatec.Syretia.Ui.Interactivity.Contract;
using Telvatec.Syretia.Ui.ViewModels.BaseClasses;
using Telvatec.Syretia.Ui.ViewModels.Events;
using Ninject;

namespace Telvatec.Syretia.Ui.ViewModels.ProjectExplorerViewModels
{
    /// <summary>
    /// Subscribes to eight event types. Every plan or document event leads to a full rebuild of the
    /// list, while the project events go through the `Project` setter.
    /// </summary>
    public class ProjectExplorerViewModel : WorkspaceToolViewModel,
        ISubscriber<ProjectOpenedEvent>,
        ISubscriber<ProjectUpdatedEvent>, ISubscriber<InspectionPlanVersionAddedEvent>,
        ISubscriber<InspectionPlanVersionDeletedEvent>, ISubscriber<InspectionPlanVersionUpdatedEvent>,
        ISubscriber<DocumentVersionAddedEvent>, ISubscriber<DocumentVersionDeletedEvent>,
        ISubscriber<ProjectClosedEvent>
    {
        /// <summary>
        /// The project whose plans are listed, or null when none is open. Handlers compare it with
        /// incoming projects by `Id`, not by reference.
        /// </summary>
        private Project _project;
        /// <summary>
        /// Each command field stays null until its property is first read. From then on it holds
        /// one `RelayCommand`, so bindings always see the same instance.
        /// </summary>
        private ICommand _editProjectCommand;
        private ICommand _createInspectionPlanVersionCommand;
        private ICommand _editInspectionPlanVersionCommand;
        private ICommand _removeInspectionPlanVersionCommand;
        private ICommand _exportToJsonCommand;
        private ICommand _exportInspectionPlanVersionToDfdCommand;
        private ICommand _exportInspectionPlanVersionToCombinedDfdCommand;
        private ICommand _exportInspectionPlanVersionToGraphicDrawingCommand;
        private ICommand _exportInspectionPlanVersionToGraphicStampsCommand;
        private ICommand _exportInspectionPlanVersionToExcelCommand;
        private ICommand _exportInspectionPlanVersionToCsvCommand;
        private ICommand _addDocumentVersionCommand;
        private ICommand _openDocumentVersionCommand;
        private ICommand _removeDocumentVersionCommand;
        private ICommand _exportToPdfCommand;
        private ICommand _exportDocumentVersionAsSvgCommand;
        private ICommand _exportDocumentVersionAsDwgDxfCommand;
        private ICommand _compareWithDocumentCommand;

        /// <summary>
        /// Handed to `BindingOperations.EnableCollectionSynchronization`, so WPF takes this lock
        /// whenever it reads the collection on behalf of a binding.
        /// </summary>
        private readonly object _inspectionPlanVersionsLock = new object();

        /// <summary>
        /// Each entry pairs an `InspectionPlanViewModel` with an expanded flag.
        /// `UpdateInspectionPlans` replaces all entries at once, so any entry held elsewhere is no
        /// longer in the list after the next rebuild.
        /// </summary>
        public ObservableCollection<Expandable<InspectionPlanViewModel>> InspectionPlanVersions { get; } =
            new ObservableCollection<Expandable<InspectionPlanViewModel>>();

        public ProjectExplorerViewModel()
        {
            // Registers the collection and its lock with WPF so bound views can observe changes
            // made off the UI thread. It runs in the constructor, before any view binds to the
            // collection.
            BindingOperations.EnableCollectionSynchronization(InspectionPlanVersions, _inspectionPlanVersionsLock);
            IconSourceString = "/Resources/IconProjectExplorer.png";
            ContentId = nameof(ProjectExplorerViewModel);
        }

        /// <summary>
        /// The `[Inject]` properties are set by Ninject after the constructor has run. That is why
        /// the constructor uses none of them and `Initialize` is the first place that may.
        /// </summary>
        [Inject]
        public IDialogService DialogService { get; set; }

        [Inject]
        public IDocumentVersionLogic DocumentVersionLogic { get; set; }

        [Inject]
        public IInspectionPlanVersionLogic InspectionPlanLogic { get; set; }

        [Inject]
        public IProjectLogic ProjectLogic { get; set; }

        [Inject]
        public IViewModelFactory ViewModelFactory { get; set; }

        [Inject]
        public IIcpDataConverter IcpDataConverter { get; set; }

        [Inject]
        public ILicenseChecker LicenseChecker { get; set; }

        [Inject]
        public Telvatec.Syretia.CrossCutting.Settings.ISettingsManager SettingsManager { get; set; }

        [Inject]
        public ICadCommandsScoper CadCommandScoper { get; set; }

        /// <summary>
        /// Reads the project that is already active, so a project opened before this view model
        /// existed is still shown. Assigning it through the `Project` setter builds the list.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            Project = ProjectLogic.GetActive();
            UpdateLocalizedProperties();
        }

        public Project Project
        {
            get => _project;
            // Both notifications are raised on every assignment, even when the new project has the
            // same `Id`. Whether the list is rebuilt is decided inside `SetNewProject`.
            private set
            {
                SetNewProject(value);
                OnPropertyChanged(nameof(Project));
                OnPropertyChanged(nameof(ProjectIsLoaded));
            }
        }

        /// <summary>
        /// The guard used by almost every command below; commands do nothing while no project is
        /// open.
        /// </summary>
        public bool ProjectIsLoaded => Project != null;

        public ICommand EditProjectCommand
            => _editProjectCommand ?? (_editProjectCommand = new RelayCommand(ShowEditProjectDialog));

        public ICommand CreateInspectionPlanVersionCommand =>
            _createInspectionPlanVersionCommand ??
            (_createInspectionPlanVersionCommand = new RelayCommand(ShowNewInspectionPlanDialog));

        public ICommand EditInspectionPlanVersionCommand =>
            _editInspectionPlanVersionCommand ??
            (_editInspectionPlanVersionCommand = new RelayCommand(ShowEditInspectionPlanVersionDialog));

        public ICommand RemoveInspectionPlanVersionCommand =>
            _removeInspectionPlanVersionCommand ??
            (_removeInspectionPlanVersionCommand = new RelayCommand(ShowRemoveInspectionPlanVersionDialog));

        public ICommand ExportToJsonCommand =>
            _exportToJsonCommand ?? (_exportToJsonCommand = new RelayCommand(ShowExportToJson));

        public ICommand ExportInspectionPlanVersionToDfdCommand =>
            _exportInspectionPlanVersionToDfdCommand ??
            (_exportInspectionPlanVersionToDfdCommand = new RelayCommand(ShowExportToDfd));

        public ICommand ExportInspectionPlanVersionToCombinedDfdCommand =>
            _exportInspectionPlanVersionToCombinedDfdCommand ??
            (_exportInspectionPlanVersionToCombinedDfdCommand = new RelayCommand(ShowExportToCombinedDfd));

        public ICommand ExportInspectionPlanVersionToGraphicDrawingCommand =>
            _exportInspectionPlanVersionToGraphicDrawingCommand ??
            (_exportInspectionPlanVersionToGraphicDrawingCommand = new RelayCommand(ShowExportToGraphicDrawing));

        public ICommand ExportInspectionPlanVersionToGraphicStampsCommand =>
            _exportInspectionPlanVersionToGraphicStampsCommand ??
            (_exportInspectionPlanVersionToGraphicStampsCommand = new RelayCommand(ShowExportToGraphicStamps));

        public ICommand ExportInspectionPlanVersionToExcelCommand =>
            _exportInspectionPlanVersionToExcelCommand ??
            (_exportInspectionPlanVersionToExcelCommand = new RelayCommand(ShowExportToExcel));

        public ICommand ExportInspectionPlanVersionToCsvCommand =>
            _exportInspectionPlanVersionToCsvCommand ??
            (_exportInspectionPlanVersionToCsvCommand = new RelayCommand(ShowExportToCsv));

        public ICommand AddDocumentVersionCommand =>
            _addDocumentVersionCommand ?? (_addDocumentVersionCommand = new RelayCommand(ShowAddDocumentDialog));

        public ICommand OpenDocumentVersionCommand =>
            _openDocumentVersionCommand ?? (_openDocumentVersionCommand = new RelayCommand(OpenDocumentVersion));

        public ICommand RemoveDocumentVersionCommand =>
            _removeDocumentVersionCommand ??
            (_removeDocumentVersionCommand = new RelayCommand(ShowRemoveDocumentDialog));

        public ICommand ExportToPdfCommand =>
            _exportToPdfCommand ?? (_exportToPdfCommand = new RelayCommand(ShowExportToPdf));

        public ICommand ExportDocumentVersionAsSvgCommand =>
            _exportDocumentVersionAsSvgCommand ??
            (_exportDocumentVersionAsSvgCommand = new RelayCommand(ShowExportDocumentAsSvg));

        public ICommand ExportDocumentVersionAsDwgDxfCommand =>
            _exportDocumentVersionAsDwgDxfCommand ??
            (_exportDocumentVersionAsDwgDxfCommand = new RelayCommand(ShowExportDocumentAsDwgDxf));

        /// <summary>
        /// The command parameter is forwarded as the event itself. A parameter of any other type
        /// becomes null through the `as` cast.
        /// </summary>
        public ICommand CompareWithDocumentCommand =>
            _compareWithDocumentCommand ??
            (_compareWithDocumentCommand =
                new RelayCommand(e => PublishEvent(e as StartCompareEvent)));

        /// <summary>
        /// After the rebuild, which has already expanded the last plan, the plan whose `Id` matches
        /// the new document's `InspectionPlanVersionId` is expanded as well. For example, with
        /// plans 1, 2 and 3 and a document added to plan 1, both plan 1 and plan 3 end up expanded.
        /// </summary>
        public void OnEventHandler(DocumentVersionAddedEvent e)
        {
            UpdateInspectionPlans(_project);

            Expandable<InspectionPlanViewModel> inspectionPlanVersion = InspectionPlanVersions
                .FirstOrDefault(d => d.Data.InspectionPlanVersion.Id == e.NewDocumentVersion.InspectionPlanVersionId);

            if (inspectionPlanVersion != null)
            {
                inspectionPlanVersion.IsExpanded = true;
            }
        }

        public void OnEventHandler(DocumentVersionDeletedEvent e)
        {
            UpdateInspectionPlans(_project);
        }

        public void OnEventHandler(InspectionPlanVersionAddedEvent e)
        {
            UpdateInspectionPlans(_project);
        }

        public void OnEventHandler(InspectionPlanVersionDeletedEvent e)
        {
            UpdateInspectionPlans(_project);
        }

        public void OnEventHandler(InspectionPlanVersionUpdatedEvent e)
        {
            UpdateInspectionPlans(_project);
        }

        /// <summary>
        /// Setting null goes through `SetNewProject`. Because the `Id` changes from a value to
        /// null, the list is cleared.
        /// </summary>
        public void OnEventHandler(ProjectClosedEvent e)
        {
            Project = null;
        }

        public void OnEventHandler(ProjectOpenedEvent e)
        {
            Project = e.Project;
        }

        /// <summary>
        /// Updates for any other project are ignored. When the `Id` matches, the new object
        /// replaces `_project`, but since the `Id` is unchanged `SetNewProject` does not rebuild
        /// the list.
        /// </summary>
        public void OnEventHandler(ProjectUpdatedEvent e)
        {
            if (e.UpdatedProject.Id != _project.Id) return;
            Project = e.UpdatedProject;
        }

        protected override void OnCultureChanged(object sender, CultureChangedEventArgs e)
        {
            UpdateLocalizedProperties();
        }

        /// <summary>
        /// Also called on culture change, so the pane title follows the current UI language.
        /// </summary>
        private void UpdateLocalizedProperties()
        {
            Logger.Trace();
            PaneTitle = Localizer.GetLocalizedStringFromResource("UIResources", "ProjectExplorer");
        }

        /// <summary>
        /// Stores the project, and rebuilds only when the `Id` changes, with null counting as its
        /// own value. For example, project 3 replaced by an updated project 3 keeps the list.
        /// Project 3 replaced by null, or by project 4, rebuilds it. Null replaced by null does
        /// nothing.
        /// </summary>
        private void SetNewProject(Project project)
        {
            Logger.Trace();
            bool projectChanged = _project?.Id != project?.Id;

            _project = project;

            if (projectChanged)
            {
                UpdateInspectionPlans(_project);

                // Expands the newest plan, which is the last one returned by the logic layer.
                Expandable<InspectionPlanViewModel> inspectionPlanVersion = InspectionPlanVersions.LastOrDefault();
                if (inspectionPlanVersion != null)
                {
                    inspectionPlanVersion.IsExpanded = true;
                }
            }
        }

        #region InspectionPlanVersions

        /// <summary>
        /// Opens the project edit dialog for the current `_project`; nothing happens when no
        /// project is loaded.
        /// </summary>
        private void ShowEditProjectDialog(object obj)
        {
            Logger.Trace();
            if (ProjectIsLoaded)
            {
                EditProjectExplorerViewModel dialogViewModel = ViewModelFactory.CreateEditProjectExplorerViewModel(_project);
                DialogService.ShowDialog(dialogViewModel);
            }
        }

        private void ShowNewInspectionPlanDialog(object obj)
        {
            Logger.Trace();
            if (ProjectIsLoaded)
            {
                // The same dialog view model type as for editing is created, with null in place of
                // an existing version.
                EditInspectionPlanVersionViewModel dialogViewModel = ViewModelFactory.CreateEditInspectionPlanVersionViewModel(null);
                DialogService.ShowDialog(dialogViewModel);
            }
        }

        private void ShowEditInspectionPlanVersionDialog(object obj)
        {
            Logger.Trace();
            if (ProjectIsLoaded && obj is InspectionPlanVersion testPlan)
            {
                // Looks up the version again by `Id` through the logic layer instead of editing
                // the bound object, and quietly returns if that version no longer exists.
                InspectionPlanVersion inspectionPlanVersion =
                    InspectionPlanLogic.Get(Project)
                        .FirstOrDefault(x => x.Id == testPlan?.Id);

                if (inspectionPlanVersion == null)
                {
                    return;
                }

                EditInspectionPlanVersionViewModel dialogViewModel =
                    ViewModelFactory.CreateEditInspectionPlanVersionViewModel(inspectionPlanVersion);
                DialogService.ShowDialog(dialogViewModel);
            }
        }

        private void ShowRemoveInspectionPlanVersionDialog(object obj)
        {
            Logger.Trace();
            if (ProjectIsLoaded && obj is InspectionPlanVersion testPlan)
            {
                // The removal goes ahead only when the version is still in the displayed list.
                bool shouldRemove = InspectionPlanVersions.Any(i => i.Data.InspectionPlanVersion.Id == testPlan.Id);
                if (shouldRemove)
                {
                    bool? confirmed = DialogService.ShowConfirmation
                        (Localizer.GetLocalizedStringFromResource("UIResources", "RemoveInspectionPlanDialogMessage"),
                        Localizer.GetLocalizedStringFromResource("UIResources", "RemoveInspectionPlanDialogTitle"),
                        MessageBoxButtonEnum.YesCancel,
                        MessageBoxImage.Question,
                        Localizer.GetLocalizedStringFromResource("UIResources", "Delete")).Confirmed;

                    // Only an explicit confirmation continues; both null and false mean cancel.
                    if (confirmed != null && (bool) confirmed)
                    {
                        try
                        {
                            // Every document of the plan is closed through events before the plan
                            // is deleted. If `Delete` then throws, those documents stay closed and
                            // the error is shown in a dialog.
                            foreach (DocumentVersion version in testPlan.DocumentVersions)
                            {
                                PublishEvent(new DocumentVersionCloseEvent(version));
                            }
                            InspectionPlanLogic.Delete(testPlan);
                        }
                        catch (Exception e)
                        {
                            DialogService.ShowExceptionDialog(e);
                        }
                    }
                }
            }
        }

        #endregion

        #region Documents

        /// <summary>
        /// Lets the user choose several files and adds each one to the given plan version in the
        /// order chosen.
        /// </summary>
        private void ShowAddDocumentDialog(object obj)
        {
            Logger.Trace();
            if (!ProjectIsLoaded || !(obj is InspectionPlanVersion planVersion))
            {
                return;
            }
            // IGES extensions are offered only when the license is valid and also carries the IGES
            // option.
            var ecsNeededLicensesExist = LicenseChecker.StatusValid && LicenseChecker.HasIgesOption;
            var filter = new List<string> { "dwg", "dxf", "png", "tif", "tiff", "bmp", "gif", "jpg", "pdf", "icp" };

            if (ecsNeededLicensesExist)
            {
                filter.AddRange(new[] { "igs", "iges", "ig2" });
            }
            OpenFileDialogSettings settings = new OpenFileDialogSettings
            {
                Title = Localizer.GetLocalizedStringFromResource("UIResources", "ProjectViewAddDocument"),
                Multiselect = true,
                Filter = filter.ToArray(),
                InitialDirectory = (string) SettingsManager.Settings.RecentDocumentPath
            };

            bool? dialogResult = DialogService.ShowOpenFileDialog(settings);
            if (dialogResult == true)
            {
                // Blank file names are skipped. Throwing on an unlicensed IGES file ends the loop
                // and leaves the command, so files earlier in the selection stay added and later
                // ones are not processed.
                foreach (var documentPath in settings.FileNames.Where(fn => !string.IsNullOrWhiteSpace(fn)))
                {
                    var isIsges = IsIgesFilename(documentPath);

                    if (!ecsNeededLicensesExist && isIsges)
                    {
                        // stop if iges-files were selected but no licences for this kind of files exists 
                        throw new Exception($"Found no license for IGES files.");
                    }
                    else
                    {
                        // The recent path is overwritten for each file, so the folder of the last
                        // file processed is the one remembered.
                        SettingsManager.Settings.RecentDocumentPath.Value = Path.GetDirectoryName(documentPath);
                        AddDocumentVersion(planVersion, documentPath);
                    }
                }
            }
        }

        /// <summary>
        /// `Path.GetExtension` keeps the leading dot, and the comparison ignores case. For example,
        /// "part.IGES" gives ".IGES", which matches; a name with no extension gives an empty
        /// string, which matches nothing.
        /// </summary>
        private bool IsIgesFilename(string fileName)
        {
            var extension = Path.GetExtension(fileName);

            return extension.EndsWith(".igs", StringComparison.OrdinalIgnoreCase)
                   || extension.EndsWith(".iges", StringComparison.OrdinalIgnoreCase)
                   || extension.EndsWith(".ig2", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Picks one of three import paths from the file extension. Null or blank input returns
        /// without effect.
        /// </summary>
        private void AddDocumentVersion(InspectionPlanVersion planVersion, string filePath)
        {
            Logger.Trace();

            if (planVersion == null || string.IsNullOrWhiteSpace(filePath))
            {
                return;
            }

            // A missing file throws before the `try`, so it is not shown in the exception dialog
            // and no progress-finished event is published.
            if (!File.Exists(filePath))
            {
                throw new ArgumentException("File does not exist: " + filePath, nameof(filePath));
            }

            try
            {
                string extension = Path.GetExtension(filePath);

                // PDF, DXF and DWG files all go through the conversion view model, which produces
                // the descriptors that are actually added.
                if (string.Equals(".pdf", extension, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(".dxf", extension, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(".dwg", extension, StringComparison.OrdinalIgnoreCase))
                {
                    // A progress phase surrounds the conversion step and is finished right after
                    // it, whatever its result.
                    PublishEvent(new ProgramProgressStartEvent("Progress_ImportDocument"));
                    PdfToDxfResultDialogViewModel pdfToDxf =
                        ViewModelFactory.CreatePdfToDxfResultDialogViewModel();

                    // PDF files should be converted to DXF format.
                    bool pdfResultOk = pdfToDxf.Initialize(filePath, false, string.Empty);

                    PublishEvent(new ProgramProgressFinishedEvent(""));

                    // Stops when conversion fails, or when the view model asks for user input and
                    // the dialog is not confirmed. The conversion view model is uninitialized on
                    // this path too, and the `finally` below still publishes a finish event.
                    if (
                        !pdfResultOk
                        || (pdfToDxf.AskUser
                            &&
                            DialogService.ShowDialog(pdfToDxf) != true))
                    {
                        pdfToDxf.Uninitialize();
                        return;
                    }

                    // A second progress phase starts for adding the documents, moving forward by
                    // 10 and then by 30.
                    PublishEvent(new ProgramProgressStartEvent("Progress_ImportDocument"));


                    PublishEvent(new ProgramProgressIncrementEvent(10d));

                    ICollection<DocumentVersionDescriptor> documentVersionDescriptors =
                        pdfToDxf.GetResultFilePaths();

                    PublishEvent(new ProgramProgressIncrementEvent(30d));

                    foreach (var item in documentVersionDescriptors)
                    {
                        Logger.Info($"Add document: {item.FilePath}");
                    }

                    // The last argument is true only for PDF input, because it is false whenever
                    // the extension is DXF or DWG.
                    DocumentVersionLogic.Add(
                        documentVersionDescriptors,
                        planVersion,
                        !extension.EqualsAny(
                            StringComparison.OrdinalIgnoreCase,
                            new[] { ".dxf", ".dwg" }));

                    // Opens the first matching document among the converted results, looked up by
                    // title in the current list.
                    OpenFirst(planVersion, documentVersionDescriptors.Select(d => d.DocumentVersion.Title).ToArray());
                    pdfToDxf.Uninitialize();
                }
                else if (".icp".Equals(extension, StringComparison.OrdinalIgnoreCase))
                {
                    PublishEvent(new ProgramProgressStartEvent("Progress_ImportICP"));

                    // The plan version gets its `Project` set before it is handed to the ICP
                    // converter.
                    planVersion.Project = Project;
                    IcpDataConverter.AddIcp(planVersion, filePath, "Ask");
                }
                else
                {
                    PublishEvent(new ProgramProgressStartEvent("Progress_ImportDocument"));

                    // import all the others
                    string documentTitle = Path.GetFileName(filePath);

                    DocumentVersion documentVersion = new DocumentVersion
                    {
                        OriginalFileName = documentTitle,
                        Title = documentTitle
                    };

                    Logger.Info($"Add document: {documentVersion.OriginalFileName}");

                    // The same path is passed both as source and as second path argument, with
                    // false as the flag, unlike the PDF path.
                    DocumentVersionLogic.Add(
                        documentVersion,
                        planVersion,
                        filePath,
                        filePath,
                        false);

                    // Tries to open the new document by its title right after adding it.
                    OpenFirst(planVersion, documentTitle);
                }
            }
            catch (Exception e)
            {
                // Import errors inside the `try`, including failed conversion or add, are shown to
                // the user instead of leaving the command.
                DialogService.ShowExceptionDialog(e);
            }
            finally
            {
                // Runs on every path that enters the `try`, including the early return after a
                // declined conversion, so the progress display is always closed.
                PublishEvent(new ProgramProgressFinishedEvent(""));
            }
        }

        /// <summary>
        /// Finds the displayed plan with the same `Id` and opens the first of its documents whose
        /// title equals any given title. The order comes from the plan's document list, not from
        /// `documentTitles`. For example, titles {"B","A"} against documents A, B opens A. Titles
        /// are compared case-sensitively, and if nothing matches, nothing opens.
        /// </summary>
        private void OpenFirst(InspectionPlanVersion planVersion, params string[] documentTitles)
        {
            InspectionPlanViewModel inspectionPlanVersionToExapand =
                InspectionPlanVersions.FirstOrDefault(d => d.Data.InspectionPlanVersion.Id == planVersion.Id)?.Data;

            DocumentViewModel firstOpened = inspectionPlanVersionToExapand?.Documents?.FirstOrDefault(d =>
                    documentTitles.Any(t =>
                        t.Equals(d.Document.Title)));

            if (firstOpened != null)
            {
                OpenDocumentVersion(firstOpened.Document);
            }
        }

        /// <summary>
        /// Opening is only announced through an event; the views that handle it do the actual
        /// opening.
        /// </summary>
        private void OpenDocumentVersion(object obj)
        {
            Logger.Trace();
            if (ProjectIsLoaded && obj is DocumentVersion version)
            {
                PublishEvent(new DocumentVersionOpenEvent(version));
            }
        }

        #endregion

        #region Exports

        /// <summary>
        /// A plan version parameter selects "JSONV1". Any other parameter, null included, becomes
        /// null through the cast and selects "JSONV2", with a null version passed to the factory.
        /// </summary>
        private void ShowExportToJson(object obj)
        {
            Logger.Trace();

            if (!ProjectIsLoaded)
            {
                return;
            }

            InspectionPlanVersion inspectionPlanVersion = obj as InspectionPlanVersion;
            IExportInspectionPlanViewModel exportModel = ViewModelFactory.CreateExportInspectionPlanViewModel(
                inspectionPlanVersion,
                new TargetParameter { Format = inspectionPlanVersion != null ? "JSONV1" : "JSONV2" });

            exportModel.ShowExportDialog();
        }

        /// <summary>
        /// The two DFD commands differ only in their export hint: all documents on one page here,
        /// combined drawings in the next one.
        /// </summary>
        private void ShowExportToDfd(object obj)
        {
            Logger.Trace();
            if (!ProjectIsLoaded || !(obj is InspectionPlanVersion inspectionPlanVersion))
            {
                return;
            }
            IExportInspectionPlanViewModel exportModel = ViewModelFactory.CreateExportInspectionPlanViewModel(
                inspectionPlanVersion,
                new TargetParameter { Format = "Dfd", ExportHint = ExportHints.AllDocumentsOnOnePage });

            exportModel.ShowExportDialog();
        }

        private void ShowExportToCombinedDfd(object obj)
        {
            Logger.Trace();
            if (!ProjectIsLoaded || !(obj is InspectionPlanVersion inspectionPlanVersion))
            {
                return;
            }
            IExportInspectionPlanViewModel exportModel = ViewModelFactory.CreateExportInspectionPlanViewModel(
                inspectionPlanVersion,
                new TargetParameter { Format = "Dfd", ExportHint = ExportHints.CombinedDrawings });

            exportModel.ShowExportDialog();
        }

        /// <summary>
        /// Starts from a shallow copy of the stored drawing settings, so assigning
        /// `StampImageOptions` does not change the stored object. Nested objects inside the copy
        /// are still shared with the settings.
        /// </summary>
        private void ShowExportToGraphicDrawing(object obj)
        {
            Logger.Trace();
            if (!ProjectIsLoaded || !(obj is InspectionPlanVersion inspectionPlanVersion))
            {
                return;
            }

            TargetParameter targetParamater = SettingsManager.Settings.GraphicsExportDrawing.Value.ShallowCopy();
            targetParamater.StampImageOptions = SettingsManager.Settings.GraphicsExportStamps.Value.ImageOptions;

            IExportInspectionPlanViewModel exportModel = ViewModelFactory.CreateExportInspectionPlanViewModel(
                inspectionPlanVersion,
                targetParamater);

            exportModel.ShowExportDialog();
        }

        /// <summary>
        /// Starts from a copy of the stored stamp settings. Its image options come from the drawing
        /// settings, and its stamp image options from the stamp settings.
        /// </summary>
        private void ShowExportToGraphicStamps(object obj)
        {
            Logger.Trace();
            if (!ProjectIsLoaded || !(obj is InspectionPlanVersion inspectionPlanVersion))
            {
                return;
            }

            TargetParameter targetParameter = SettingsManager.Settings.GraphicsExportStamps.Value.ShallowCopy();
            targetParameter.ImageOptions = SettingsManager.Settings.GraphicsExportDrawing.Value.ImageOptions;
            targetParameter.StampImageOptions = SettingsManager.Settings.GraphicsExportStamps.Value.ImageOptions;

            IExportInspectionPlanViewModel exportModel = ViewModelFactory.CreateExportInspectionPlanViewModel(
                inspectionPlanVersion,
                targetParameter);

            exportModel.ShowExportDialog();
        }

        /// <summary>
        /// The Excel and CSV exports pass only a format name and leave the other target parameters
        /// at their defaults.
        /// </summary>
        private void ShowExportToExcel(object obj)
        {
            Logger.Trace();
            if (!ProjectIsLoaded || !(obj is InspectionPlanVersion inspectionPlanVersion))
            {
                return;
            }
            IExportInspectionPlanViewModel exportModel = ViewModelFactory.CreateExportInspectionPlanViewModel(
                inspectionPlanVersion,
                new TargetParameter { Format = "Excel" });

            exportModel.ShowExportDialog();
        }

        private void ShowExportToCsv(object obj)
        {
            Logger.Trace();
            if (!ProjectIsLoaded || !(obj is InspectionPlanVersion inspectionPlanVersion))
            {
                return;
            }

            IExportInspectionPlanViewModel exportModel = ViewModelFactory.CreateExportInspectionPlanViewModel(
                inspectionPlanVersion,
                new TargetParameter { Format = "csv" });

            exportModel.ShowExportDialog();
        }

        /// <summary>
        /// Accepts either a single document version or a whole inspection plan version. Any other
        /// parameter is ignored.
        /// </summary>
        private void ShowExportToPdf(object obj)
        {
            Logger.Trace();
            if (!ProjectIsLoaded)
            {
                return;
            }

            if (obj is DocumentVersion version)
            {
                DialogService.ShowDialog(ViewModelFactory.CreatePdfExportViewModel(version));
            }
            else if (obj is InspectionPlanVersion inspectionPlanVersion)
            {
                DialogService.ShowDialog(ViewModelFactory.CreatePdfExportViewModel(inspectionPlanVersion));
            }
        }

        private void ShowExportDocumentAsSvg(object obj)
        {
            Logger.Trace();
            if (ProjectIsLoaded && obj is DocumentVersion version)
            {
                SvgExportViewModel dialogViewModel = ViewModelFactory.CreateSvgExportViewModel(version);
                DialogService.ShowDialog(dialogViewModel);
            }
        }

        /// <summary>
        /// The demo check comes before the project and parameter checks, so demo users see the info
        /// dialog even when no project is loaded.
        /// </summary>
        private void ShowExportDocumentAsDwgDxf(object obj)
        {
            Logger.Trace();

            if (LicenseChecker.IsDemo)
            {
                var dialogSettings = new MessageBoxSettings
                {
                    DialogTitle = Localizer.GetLocalizedStringFromResource("UIResources", "DemoMode"),
                    Icon = MessageBoxImage.Asterisk,
                    Message = Localizer.GetLocalizedStringFromResource("UIResources", "NotAvailableInDemo")
                };
                DialogService.ShowInfoDialog(dialogSettings);
                return;
            }

            if (ProjectIsLoaded && obj is DocumentVersion version)
            {
                SaveFileDialogSettings settings = new SaveFileDialogSettings
                {
                    DefaultExt = "dwg",
                    Filter = new[] { "dwg", "dxf" },
                    InitialDirectory = (string)SettingsManager.Settings.RecentExportPath
                };

                // The outer `try` covers the save dialog and the inner one covers the export.
                // Failures in either are only logged, and the user sees no message.
                try
                {
                    bool? dialogResult = DialogService.ShowSaveFileDialog(settings, false);
                    if (dialogResult != null && (bool)dialogResult)
                    {
                        // The folder is remembered before the export runs, so it is kept even when
                        // the export fails.
                        SettingsManager.Settings.RecentExportPath.Value = Path.GetDirectoryName(settings.FileName);

                        try
                        {
                            CadCommandScoper.Get(version).FileExportDwg(settings.FileName, true);
                        }
                        catch (Exception e)
                        {
                            Logger.Error(e, "Error while export to {0}", settings.FileName);
                        }
                    }
                }
                catch (Exception saveFileDialogException)
                {
                    Logger.Error(saveFileDialogException, "Error while getting filename for export to dwx/dxf");
                }
            }
        }

        #endregion

        #region DocumentVersions

        /// <summary>
        /// Asks for confirmation and then deletes the document version. Delete errors are shown in
        /// a dialog.
        /// </summary>
        private void ShowRemoveDocumentDialog(object obj)
        {
            Logger.Trace();
            if (!(obj is DocumentVersion version) || !ProjectIsLoaded)
            {
                return;
            }

            bool? confirmed =
                DialogService.ShowConfirmation
                (Localizer.GetLocalizedStringFromResource("UIResources", "RemoveDocumentDialogMessage"),
                    Localizer.GetLocalizedStringFromResource("UIResources", "RemoveDocumentDialogTitle"),
                    MessageBoxButtonEnum.YesCancel,
                    MessageBoxImage.Question,
                    Localizer.GetLocalizedStringFromResource("UIResources", "Delete")).Confirmed;

            // As with plan removal, only an explicit confirmation goes on to delete.
            if (confirmed != null && (bool)confirmed)
            {
                try
                {
                    DocumentVersionLogic.Delete(version);
                }
                catch (Exception e)
                {
                    DialogService.ShowExceptionDialog(e);
                }
            }
        }

        #endregion

        #region Helper

        /// <summary>
        /// Clears the list and, when a project is given, refills it with new view models for every
        /// plan the logic layer returns. Earlier expansion states are dropped, and only the last
        /// entry is expanded. For example, three plans give three entries with only the third
        /// expanded, while a null project leaves the list empty.
        /// </summary>
        private void UpdateInspectionPlans(Project project)
        {
            Logger.Trace();

            InspectionPlanVersions.Clear();
            if (project != null)
            {
                List<InspectionPlanVersion> inspectionPlanVersions = InspectionPlanLogic.Get(project);
                InspectionPlanVersions.AddRange(
                    inspectionPlanVersions.Select(v => new Expandable<InspectionPlanViewModel>(ViewModelFactory.CreateInspectionPlanViewModel(v))).ToArray());

                Expandable<InspectionPlanViewModel> inspectionPlanViewModel = InspectionPlanVersions.LastOrDefault();
                if (inspectionPlanViewModel != null)
                {
                    inspectionPlanViewModel.IsExpanded = true;
                }
            }
        }

        #endregion
    }
}
