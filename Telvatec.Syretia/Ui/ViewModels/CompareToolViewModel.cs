/*
 * Holds one comparison between a source and a target document version, and the list of differences
 * between them. Start stores both panes, links the target renderer to the source renderer in the
 * compare colours, and hands Refresh to Commander.BeginRun. Refresh asks CompareLogic for the
 * compared characteristics, has the kernel build one row per result, and hands the rows to Fill,
 * which disposes the old rows under the lock registered with WPF. Transfer and merge end elsewhere
 * and come back as events, and each event refreshes the list only when it names the current
 * target. Stop unlinks the renderers and empties the list.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataClasses;
using Telvatec.Syretia.CrossCutting.Settings;
using Telvatec.Syretia.Logic;
using Telvatec.Syretia.Ui.Interactivity.Contract;
using Telvatec.Syretia.Ui.SharedViewModels;
using Telvatec.Syretia.Ui.ViewModels.BaseClasses;
using Telvatec.Syretia.Ui.ViewModels.Events;
using Ninject;
using Ninject.Parameters;
using Ninject.Syntax;

namespace Telvatec.Syretia.Ui.ViewModels
{
    /// <summary>
    /// Tool pane of a comparison: what changed between the source drawing and the target drawing,
    /// the transfer of all characteristics, the merge of one of them and the synced views.
    /// </summary>
    public class CompareToolViewModel : WorkspaceToolViewModel,
        ISubscriber<TransferFinishedEvent>,
        ISubscriber<MergeFinishedEvent>
    {
        /// <summary>
        /// Registered with EnableCollectionSynchronization, so the collection may be changed off
        /// the UI thread as long as the change holds this lock, as Fill does.
        /// </summary>
        private readonly object _comparedCharacteristicsLock = new object();
        private DocumentVersionViewModel _source;
        private DocumentVersionViewModel _target;
        private bool _isSynced;
        private ComparedCharacteristicViewModel _selectedComparedCharacteristic;

        public CompareToolViewModel()
        {
            ContentId = nameof(CompareToolViewModel);
            // Done in the constructor, on the thread that creates the view model, before any view
            // can bind to the list.
            BindingOperations.EnableCollectionSynchronization(ComparedCharacteristics, _comparedCharacteristicsLock);
            // All three commands are enabled only while Target is set; Start and Stop set and
            // clear Source together with Target, so the handlers can read Source without a null
            // check.
            TransferAllCommand = new DirectCommand(_ => TransferAll(), _ => Target != null);
            // Merge receives the command parameter itself; see Merge for how a missing parameter
            // is handled.
            MergeCommand = new DirectCommand(Merge, _ => Target != null);
            StopCompareCommand = new DirectCommand(_ => Workspace.StopCompare(), _ => Target != null);
        }

        [Inject]
        public IResolutionRoot ResolutionRoot { get; set; }

        [Inject]
        public ICompareLogic CompareLogic { get; set; }

        [Inject]
        public IDialogService DialogService { get; set; }

        [Inject]
        public IDocumentVersionLogic DocumentVersionLogic { get; set; }

        [Inject]
        public ISettingsManager SettingsManager { get; set; }

        [Inject]
        public ToolManager.ToolManager ToolManager { get; set; }

        [Inject]
        public Workspace Workspace { get; set; }

        public ObservableCollection<ComparedCharacteristicViewModel> ComparedCharacteristics { get; } = new ObservableCollection<ComparedCharacteristicViewModel>();

        /// <summary>
        /// The list of the view; the selected row is scrolled into it.
        /// </summary>
        public DataGrid LView { get; set; }

        public DocumentVersionViewModel Source
        {
            get => _source;
            private set => SetProperty(ref _source, value);
        }

        public DocumentVersionViewModel Target
        {
            get => _target;
            private set => SetProperty(ref _target, value);
        }

        public ComparedCharacteristicViewModel SelectedComparedCharacteristic
        {
            get => _selectedComparedCharacteristic;
            set
            {
                // Scrolls only when the selection really changed and is not null; clearing the
                // selection leaves the grid where it is.
                if (SetProperty(ref _selectedComparedCharacteristic, value) && value != null)
                {
                    LView?.ScrollIntoView(value);
                }
            }
        }

        /// <summary>
        /// Both drawings pan and zoom together.
        /// </summary>
        public bool IsSynced
        {
            get => _isSynced;
            set
            {
                // An unchanged value is not pushed to the panes again; a pane that is null, with
                // no comparison running, is skipped.
                if (!SetProperty(ref _isSynced, value))
                {
                    return;
                }

                if (Source != null)
                {
                    Source.IsSynced = value;
                }

                if (Target != null)
                {
                    Target.IsSynced = value;
                }
            }
        }

        public ICommand TransferAllCommand { get; }

        public ICommand MergeCommand { get; }

        public ICommand StopCompareCommand { get; }

        public override void Initialize()
        {
            base.Initialize();
            PaneTitle = Localizer.GetLocalizedStringFromResource("UIResources", "CompareDialogTitle");
        }

        protected override void OnCultureChanged(object sender, CultureChangedEventArgs args)
        {
            // The title is read from the resources again so that it follows the new culture.
            PaneTitle = Localizer.GetLocalizedStringFromResource("UIResources", "CompareDialogTitle");
            base.OnCultureChanged(sender, args);
        }

        /// <summary>
        /// Starts the comparison of the target drawing with the source drawing.
        /// </summary>
        public void Start(DocumentVersionViewModel source, DocumentVersionViewModel target)
        {
            Source = source;
            Target = target;
            // The tool starts synced only when both panes already are; when that result differs
            // from the current flag, the setter also writes it to both panes.
            IsSynced = source.IsSynced && target.IsSynced;
            // The target drawing shows the source drawing over it in the compare colours of the
            // settings.
            target.CadImageViewModel.Renderer.CompareColors = SettingsManager.Settings.RedGreenColorPalette.Value
                .Select(c => System.Drawing.Color.FromArgb(c.A, c.R, c.G, c.B).ToArgb()).ToArray();
            // The target renderer now draws against the source renderer; Stop undoes this by
            // passing null.
            target.CadImageViewModel.Renderer.SetCompareSource(source.CadImageViewModel.Renderer);
            // Refresh reads Source and Target when it runs, so a Stop before that makes it return
            // without building rows.
            Commander.BeginRun(Refresh);
        }

        /// <summary>
        /// Ends the comparison; the target drawing is shown alone again and the list is emptied.
        /// </summary>
        public void Stop()
        {
            // The renderer is unlinked before Target is cleared; on a tool with no comparison,
            // Stop only resets the flags and empties the list.
            Target?.CadImageViewModel.Renderer.SetCompareSource(null);
            Source = null;
            Target = null;
            IsSynced = false;
            // An empty array makes Fill dispose the old rows and leave the list empty.
            Fill(Array.Empty<ComparedCharacteristicViewModel>());
        }

        private void Refresh()
        {
            // Local copies keep one pair for the whole method even if the properties change
            // meanwhile; with either of them missing there is nothing to compare.
            var source = Source;
            var target = Target;
            if (source == null || target == null)
            {
                return;
            }

            try
            {
                // The kernel builds each row, and the ConstructorArgument names must match the row
                // constructor's parameter names; its other dependencies are injected. ToArray
                // builds every row before Fill touches the list, so a failure leaves the old rows
                // in place.
                var rows = CompareLogic.CompareDocuments(source.DocumentVersion, target.DocumentVersion)
                    .Select(c => ResolutionRoot.Get<ComparedCharacteristicViewModel>(
                        new ConstructorArgument("comparedCharacteristic", c),
                        new ConstructorArgument("targetDocumentVersion", target.DocumentVersion),
                        new ConstructorArgument("sourceDocumentVersion", source.DocumentVersion)))
                    .ToArray();
                Fill(rows);
            }
            catch (Exception ex)
            {
                // A failure of the compare or of building a row only shows a dialog; the previous
                // list stays.
                DialogService.ShowExceptionDialog(ex);
            }
        }

        private void Fill(ComparedCharacteristicViewModel[] rows)
        {
            // Each old row is disposed before the list is cleared, since the rows belong to this
            // list.
            lock (_comparedCharacteristicsLock)
            {
                foreach (var row in ComparedCharacteristics)
                {
                    row.Dispose();
                }

                ComparedCharacteristics.Clear();
                foreach (var row in rows)
                {
                    ComparedCharacteristics.Add(row);
                }
            }
        }

        /// <summary>
        /// Transfers all characteristics of the source drawing that are found in the target
        /// drawing, the free ones included, and the annotations of the source drawing.
        /// </summary>
        private void TransferAll()
        {
            // Read before the work is queued, so the queued work keeps this pair even if Stop
            // clears the properties first.
            var source = Source.DocumentVersion;
            var target = Target.DocumentVersion;
            Commander.BeginRun(() =>
            {
                try
                {
                    // The annotations go over after the characteristics; a failure here skips them
                    // and is shown in a dialog. The list is not refreshed here but by the
                    // TransferFinishedEvent handler, when that event names this target.
                    CompareLogic.Transfer(source, target, false, true);
                    DocumentVersionLogic.TransferAnnotations(source, target);
                }
                catch (Exception ex)
                {
                    DialogService.ShowExceptionDialog(ex);
                }
            });
        }

        /// <summary>
        /// Starts the merge tool for the source characteristic of the row; the next click in the
        /// target drawing places it.
        /// </summary>
        private void Merge(object parameter)
        {
            // A row passed as the command parameter takes precedence over the selection; no row,
            // or a row with no source characteristic, ends the method.
            var row = parameter as ComparedCharacteristicViewModel ?? SelectedComparedCharacteristic;
            var sourceCharacteristic = row?.ComparedCharacteristic.SourceCharacteristic;
            if (sourceCharacteristic == null)
            {
                return;
            }

            // The target pane is made active before the event is published and the merging tool is
            // activated last.
            Workspace.SetActiveDocument(Target);
            PublishEvent(new MergeSelectionEvent(sourceCharacteristic, Source.DocumentVersion, Target.DocumentVersion));
            ToolManager.SetActiveTool(ToolEnum.Merging.ToString());
        }

        public void OnEventHandler(TransferFinishedEvent e)
        {
            // Versions are matched by Id, not by reference. With no comparison running, Target is
            // null, so an event without a target version also matches, and Refresh then returns
            // early.
            if (e.TargetDocumentVersion?.Id == Target?.DocumentVersion.Id)
            {
                Refresh();
            }
        }

        public void OnEventHandler(MergeFinishedEvent e)
        {
            // Same check as for a finished transfer.
            if (e.TargetDocumentVersion?.Id == Target?.DocumentVersion.Id)
            {
                Refresh();
            }
        }
    }
}
