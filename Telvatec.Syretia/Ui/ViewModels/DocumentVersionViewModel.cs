/*
 * Represents one opened drawing as a document pane, identified in the docking layout by the
 * drawing's id. After injection, Initialize sets the title from the drawing and resolves the
 * render surface, command prompt and CAD object tree from the kernel, all bound to the same
 * drawing. All CAD access goes through CadCommands, which asks the scoper for this drawing's
 * commands on every read. The right-click check, the cancelling of stamp placement and the zoom to
 * a stamp all act on those commands, and DisposeManaged releases the three child view models
 * before the base detaches the bound views.
 */
using System;
using System.Linq;
using System.Windows;
using Telvatec.Syretia.Cad.Contract;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataClasses;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.CrossCutting.Settings;
using Telvatec.Syretia.Data.DatabaseContext.Contract;
using Telvatec.Syretia.Logic;
using Telvatec.Syretia.Logic.CadCommands.Contract;
using Telvatec.Syretia.Logic.LicenseChecker.Contract;
using Telvatec.Syretia.Ui.SharedViewModels;
using Telvatec.Syretia.Ui.ViewModels.BaseClasses;
using Telvatec.Syretia.Ui.ViewModels.Events;
using Telvatec.Syretia.Ui.ViewModels.ToolManager.Tools;
using Ninject;
using Ninject.Parameters;
using Ninject.Syntax;

namespace Telvatec.Syretia.Ui.ViewModels
{
    /// <summary>
    /// A drawing opened as a document pane: its render surface, its CAD object tree and command
    /// prompt, and its state while it is compared with another drawing.
    /// </summary>
    public class DocumentVersionViewModel : WorkspaceDocumentViewModel, ISubscriber<ZoomToStampEvent>
    {
        /// <summary>
        /// Name of the temporary selection set used only for the right-click hit tests;
        /// EvaluateContextMenuInformation clears it at its end, so the probe leaves no selection
        /// behind.
        /// </summary>
        private const string ContextMenuSelectionSet = "ContextMenu";

        private bool _isComparing;
        private bool _isSynced;
        private DocumentVersionViewModel _counterpartDocumentVersion;
        private bool _isCadContextMenu;
        private bool _isStampContextMenu;

        public DocumentVersionViewModel(DocumentVersion documentVersion)
        {
            // A null drawing throws at once, because ContentId, the title and every CAD call read
            // from it.
            DocumentVersion = documentVersion ?? throw new ArgumentNullException(nameof(documentVersion));
            ContentId = documentVersion.Id.ToString();
        }

        [Inject]
        public IResolutionRoot ResolutionRoot { get; set; }

        [Inject]
        public ToolManager.ToolManager ToolManager { get; set; }

        [Inject]
        public ISettingsManager SettingsManager { get; set; }

        [Inject]
        public ILicenseChecker LicenseChecker { get; set; }

        [Inject]
        public ICadCommandsScoper CadCommandsScoper { get; set; }

        [Inject]
        public ICadDocumentTreeRendererFactory CadDocumentTreeRendererFactory { get; set; }

        [Inject]
        public IStampLogic StampLogic { get; set; }

        [Inject]
        public FilterPopupViewModel FilterPopupViewModel { get; set; }

        public DocumentVersion DocumentVersion { get; }

        /// <summary>
        /// Not cached: each read asks the scoper again, so the methods below copy it into a local
        /// once and work on that.
        /// </summary>
        public ICadCommands CadCommands => CadCommandsScoper.Get(DocumentVersion);

        public CadImageViewModel CadImageViewModel { get; private set; }

        public CadDocumentTreeViewModel CadDocumentTreeViewModel { get; private set; }

        public CommandPromptViewModel CommandPromptViewModel { get; private set; }

        /// <summary>
        /// The filter of the characteristics that the tools act on; null when no filter is set.
        /// </summary>
        public UiFilter UiFilter => FilterPopupViewModel.Filter;

        public bool IsComparing
        {
            get => _isComparing;
            set => SetProperty(ref _isComparing, value);
        }

        /// <summary>
        /// While comparing, the views of both drawings pan and zoom together.
        /// </summary>
        public bool IsSynced
        {
            get => _isSynced;
            set => SetProperty(ref _isSynced, value);
        }

        /// <summary>
        /// The drawing this one is compared with; null while not comparing.
        /// </summary>
        public DocumentVersionViewModel CounterpartDocumentVersion
        {
            get => _counterpartDocumentVersion;
            set => SetProperty(ref _counterpartDocumentVersion, value);
        }

        public bool IsCadContextMenu
        {
            get => _isCadContextMenu;
            private set => SetProperty(ref _isCadContextMenu, value);
        }

        public bool IsStampContextMenu
        {
            get => _isStampContextMenu;
            private set => SetProperty(ref _isStampContextMenu, value);
        }

        public override void Initialize()
        {
            base.Initialize();
            PaneTitle = DocumentVersion.Title;

            // One constructor argument serves all three resolutions, so each child gets this
            // pane's drawing.
            var documentArgument = new ConstructorArgument("documentVersion", DocumentVersion);
            CadImageViewModel = ResolutionRoot.Get<CadImageViewModel>(documentArgument);
            CommandPromptViewModel = ResolutionRoot.Get<CommandPromptViewModel>(documentArgument);
            // The tree's renderer is built from CadCommands.Context.CadDocument, so the scoper
            // must already provide commands with a context when Initialize runs.
            CadDocumentTreeViewModel = ResolutionRoot.Get<CadDocumentTreeViewModel>(
                documentArgument,
                new ConstructorArgument("cadDocumentTreeRenderer", CadDocumentTreeRendererFactory.CreateCadDocumentTreeRenderer(CadCommands.Context.CadDocument)));
        }

        /// <summary>
        /// Looks at what lies under the right-clicked point: a stamp gives the stamp menu, another
        /// CAD element the CAD menu.
        /// </summary>
        public void EvaluateContextMenuInformation(Point position)
        {
            // Both flags are reset first, so a click while the drawing still loads, or on empty
            // space, shows neither menu.
            IsStampContextMenu = false;
            IsCadContextMenu = false;
            var cadCommands = CadCommands;
            if (cadCommands?.LoadingFinished != true)
            {
                return;
            }

            // Screen pixels are rounded to whole numbers before conversion, e.g. 120.6 becomes 121
            // and 80.4 becomes 80.
            var point = cadCommands.Context.ScreenToWorldCoordinates((int)Math.Round(position.X), (int)Math.Round(position.Y));
            // A stamp wins: the CAD selection is tried only when no stamp lies under the point,
            // and a null result counts as no hit.
            IsStampContextMenu = cadCommands.CharacteristicStampSelect(SelectFunctionEnum.Set, SelectOptionFlags.Single, ContextMenuSelectionSet, point)?.Any() == true;
            if (!IsStampContextMenu)
            {
                IsCadContextMenu = cadCommands.SelectionSelect(SelectFunctionEnum.Set, SelectOptionFlags.Single, ContextMenuSelectionSet, point)?.Any() == true;
            }

            // The probe set is cleared whether or not anything was hit.
            cadCommands.SelectionSetClear(ContextMenuSelectionSet);
        }

        /// <summary>
        /// Cancels the placing of a stamp. Returns true if a stamp was being placed.
        /// </summary>
        public bool AbortStampPositioning()
        {
            var cadCommands = CadCommands;
            // Only a StampTool in a loaded drawing that waits for a point counts as placing; in
            // any other case nothing is cancelled and false is returned.
            if (ToolManager.Tool is not StampTool || cadCommands?.LoadingFinished != true || !cadCommands.Context.CommandMode.HasFlag(CommandModeFlags.Point))
            {
                return false;
            }

            cadCommands.Context.CancelCommand();
            return true;
        }

        /// <summary>
        /// Called after a stamp was moved in the drawing; the project then holds unsaved changes.
        /// </summary>
        public void UpdateCoordinates()
        {
            // Coordinates are announced first, then the project is marked as holding unsaved
            // changes.
            PublishEvent(new CoordinatesUpdatedEvent());
            PublishEvent(new HasUnsavedChangesEvent());
        }

        public void OnEventHandler(ZoomToStampEvent e)
        {
            // Every pane is subscribed to this event; only the pane whose drawing holds the stamp
            // zooms, the others return here.
            if (StampLogic.Get(DocumentVersion).All(s => s.Id != e.StampId))
            {
                return;
            }

            // The stamp is found by its id passed as text under the "Guid" key.
            CadCommands.CharacteristicStampZoom("Guid", e.StampId.ToString());
        }

        protected override void DisposeManaged()
        {
            // The null-conditional calls cover a pane disposed before Initialize created its
            // children; the children are released before the base clears the handlers.
            CadImageViewModel?.Dispose();
            CadDocumentTreeViewModel?.Dispose();
            CommandPromptViewModel?.Dispose();
            base.DisposeManaged();
        }
    }
}
