/*
 * Base class for viewer tools that turns mouse and keyboard input into calls on the CAD command
 * object of the document last passed to OnDocumentChanged. Most input handlers return early unless
 * IsStartCommandOk is true. Pan and zoom helpers act on the counterpart document when a comparison
 * is synced, and otherwise on the tool's own viewer. Wheel zooming adds up the requested factors
 * under a lock and applies them one step at a time through Commander.BeginRun until the applied
 * factor matches the requested one. InitializeTool and UnInitializeTool switch IsActive and report
 * cursor changes through CursorChanged, and Escape can raise ToolFinished.
 */
using Telvatec.Syretia.Cad.Contract;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataClasses;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.Logic;
using Telvatec.Syretia.Logic.CadCommands.Contract;
using Telvatec.Syretia.Ui.Interactivity.Contract;
using Telvatec.Syretia.Ui.SharedViews;
using Telvatec.Syretia.Ui.ViewModels.BaseClasses;
using Telvatec.Syretia.Ui.ViewModels.Events;
using Telvatec.Syretia.Ui.ViewModels.ToolManager.DataClasses;
using Ninject;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Linq;

namespace Telvatec.Syretia.Ui.ViewModels.ToolManager
{
    public abstract class ToolBase : ViewModel
    {
        /// <summary>
        /// Null until OnDocumentChanged binds a document, and null again when a null document is
        /// passed; handlers guard it through IsStartCommandOk or null-conditional calls.
        /// </summary>
        protected ICadCommands CadCommands;
        public DocumentVersionViewModel DocumentVersionViewModel;
        /// <summary>
        /// Wheel-zoom state, read and written only under _lockZoom: _actualZoomFactor is the
        /// product of the factors applied so far in the current run, _wantedZoomFactor is the
        /// product requested so far, _zoomPoint is the latest world point, and _isZooming marks a
        /// run in progress.
        /// </summary>
        private double _actualZoomFactor;
        private double _wantedZoomFactor;
        private Point3D _zoomPoint;
        private bool _isZooming;
        /// <summary>
        /// Names of the selection sets passed to the CAD select calls, for hover highlighting and
        /// for stamp selection.
        /// </summary>
        protected const string HighlightSelectionSet = "Highlight";
        protected const string StampingSelectionSet = "Stamping";

        private readonly object _lockZoom = new object();

        protected ToolBase()
        {
            ZoomToExtentsCommand = new RelayCommand(ZoomToExtents);
            ZoomOutCommand = new RelayCommand(ZoomOut);
            ZoomInCommand = new RelayCommand(ZoomIn);
        }

        [Inject]
        public ICharacteristicLogic CharacteristicLogic { get; set; }

        [Inject]
        public SelectionService SelectionService { get; set; }

        [Inject]
        public ICadCommandsScoper CadCommandsScoper { get; set; }

        [Inject]
        public IDialogService DialogService { get; set; }

        [Inject]
        public ILocalization Localization { get; set; }

        [Inject]
        public ILogging Logger { get; set; }

        [Inject]
        public IViewModelFactory ViewModelFactory { get; set; }

        [Inject]
        public ICharacteristicNumberService NumberService { get; set; }

        [Inject]
        public Workspace Workspace { get; set; }

        /// <summary>
        /// Non-null only while comparing with sync on; it is then the counterpart's CAD document,
        /// and the zoom and dolly helpers redirect to it.
        /// </summary>
        public ICadDocument SyncedDocument => DocumentVersionViewModel.IsComparing && DocumentVersionViewModel.IsSynced ? DocumentVersionViewModel.CounterpartDocumentVersion.CadCommands.Context.CadDocument : null;

        public event EventHandler<CursorChangedEventArgs> CursorChanged;

        public event EventHandler<ToolFinishedEventArgs> ToolFinished;

        public abstract string Name { get; }

        public virtual Cursor Cursor => Cursors.Arrow;

        public abstract bool IsCursorStacked { get; }

        protected bool IsActive { get; private set; }

        /// <summary>
        /// Subclasses opt in; with the default false, left-press selection, stamp hovering and
        /// stamp dragging are all skipped.
        /// </summary>
        protected virtual bool CanDragStamps => false;

        protected virtual bool CanHighlightCharacteristics => false;

        public virtual void OnMouseLeftButtonDown(Point position, ModifierKeys modifiers)
        {
            Logger.Debug("OnMouseLeftButtonDown");
            // A left press selects stamps only in tools that can drag them; other tools handle the
            // press in overrides.
            if (IsStartCommandOk && CanDragStamps)
            {
                SelectCharacteristics(SelectFunctionEnum.Set, modifiers, position);
            }
        }

        public virtual void OnMouseLeftButtonUp(Point position, ModifierKeys modifiers)
        {
            Logger.Debug("OnMouseLeftButtonUp");
        }

        public bool SetPoint(Point position)
        {
            Logger.Trace("SetPoint");
            if (!IsStartCommandOk) return false;
            // Comparing with == true makes a null CadCommands count as false; the point is passed
            // on only while a command is waiting for point input.
            if (CadCommands?.Context.CommandMode.HasFlag(CommandModeFlags.Point) == true)
            {
                // The coordinates are truncated to int here, while ScreenToWorldCoordinates rounds
                // them.
                CadCommands?.Context.SetPoint((int)position.X, (int)position.Y);
                return true;
            }

            return false;
        }

        protected Point3D ScreenToWorldCoordinates(Point screenPoint)
        {
            // Rounds to the nearest pixel; returns null when no CadCommands is bound.
            return CadCommands?.Context.ScreenToWorldCoordinates((int)Math.Round(screenPoint.X), (int)Math.Round(screenPoint.Y));
        }

        protected Point WorldToScreenCoordinates(Point3D worldPoint)
        {
            // Falls back to a default (0,0) point when no CadCommands is bound.
            return CadCommands?.Context.WorldToScreenCoordinates(worldPoint) ?? new Point();
        }

        public virtual void OnMouseLeftSingleClick(Point position, ModifierKeys modifiers)
        {
            Logger.Debug("OnMouseLeftSingleClick");
        }

        public virtual void OnMouseLeftDoubleClick(Point position, ModifierKeys modifiers, bool capsLock)
        {
            Logger.Debug("OnMouseLeftDoubleClick");
            // A double click also runs the single-click handling, so overrides of
            // OnMouseLeftSingleClick see both.
            OnMouseLeftSingleClick(position, modifiers);
        }

        public virtual void OnMouseMiddleButtonDown(Point position, ModifierKeys modifiers)
        {
            Logger.Debug("OnMouseMiddleButtonDown");
            if (!IsStartCommandOk) return;
            // The grabbing cursor is shown only for the length of the dolly call and is then
            // reset.
            SetCursor(TelvatecCursors.GrabbingHand);

            ViewerDolly(ScreenToWorldCoordinates(position), null);

            ResetCursor();
        }

        public virtual void OnMouseMiddleButtonUp(Point position, ModifierKeys modifiers)
        {
            Logger.Debug("OnMouseMiddleButtonUp");
        }

        public virtual void OnMouseRightButtonDown(Point mousePoint, ModifierKeys modifiers)
        {
            Logger.Debug("OnMouseRightButtonDown");
        }

        public virtual void OnMouseRightButtonUp(Point position, ModifierKeys modifiers)
        {
            Logger.Debug("OnMouseRightButtonUp");
        }

        public virtual void OnMouseWheel(Point position, int delta)
        {
            Logger.Debug("OnMouseWheel");
            if (!IsStartCommandOk) return;

            try
            {
                var point = ScreenToWorldCoordinates(position);
                // Wheel up uses 1/0.9, so one notch up and one notch down multiply to exactly 1
                // (1.1111 × 0.9 = 1.0) and the view returns to its old scale.
                ZoomWheelDocument(delta > 0 ? 1.1111111111111112 : 0.9, point);
            }
            catch (Exception ex)
            {
                // A failed wheel zoom is shown to the user rather than thrown back to the input
                // handler.
                DialogService.ShowExceptionDialog(ex);
            }
        }

        /// <summary>
        /// Static, so every tool shares one value; ZoomIn applies 1.25 and ZoomOut 0.75, which are
        /// not inverses (1.25 × 0.75 = 0.9375).
        /// </summary>
        protected static double ZoomFactor = 0.25;
        private string? _hoveredStamp;

        protected string HoveredStamp
        {
            // Returns "" for no stamp, while IsAboveStamp reads the raw field.
            get { return _hoveredStamp ?? ""; }
            set
            {
                // The old state is taken before the update so the cursor changes only on
                // transitions: null to "A" shows the move cursor, "A" to "B" changes nothing, and
                // "B" to null restores the tool's own Cursor.
                var oldIsAboveStamp = IsAboveStamp;
                if (SetProperty(ref _hoveredStamp, value))
                {
                    if (!oldIsAboveStamp && IsAboveStamp)
                    {
                        Logger.Debug("HoveredStamp " + _hoveredStamp);
                        SetCursor(TelvatecCursors.MoveStamps);
                    }
                    else if (oldIsAboveStamp && !IsAboveStamp)
                    {
                        Logger.Debug("HoveredStamp " + _hoveredStamp);
                        SetCursor(Cursor);
                    }
                }
            }
        }

        protected bool IsAboveStamp => !string.IsNullOrEmpty(_hoveredStamp);

        protected string? GetTopStampHandle(Point position)
        {
            // Runs a single-stamp select at the mouse position into the "MoveStamps" set and keeps
            // only the handles; a null result becomes an empty list.
            var hoveredStamps = CadCommands.CharacteristicStampSelect(SelectFunctionEnum.Set, SelectOptionFlags.Single, "MoveStamps", ScreenToWorldCoordinates(position))?.Select(i => i.Handle).ToList();
            hoveredStamps ??= new List<string>();

            // The handles are sorted and the last one is taken as the top stamp; with no stamp
            // under the mouse, LastOrDefault returns null.
            hoveredStamps.Sort();

            return hoveredStamps.LastOrDefault();
        }

        public virtual void OnMouseMove(Point point)
        {
            Logger.Trace("OnMouseMove");
            if (!IsStartCommandOk) return;

            // Hover is updated first so that characteristic highlighting below is skipped while
            // the mouse is over a stamp.
            if (CanDragStamps)
            {
                var topHoveredStamp = GetTopStampHandle(point);
                HoveredStamp = topHoveredStamp;
            }

            if (CanHighlightCharacteristics && HoveredStamp.IsNullOrEmpty())
            {
                var selectOption = SelectOptionFlags.Single | SelectOptionFlags.TryHighlight;
                // Highlights at most one characteristic under the mouse in the "Highlight"
                // selection set.
                var result = CadCommands?.SelectionSelect(SelectFunctionEnum.Set, selectOption, HighlightSelectionSet, ScreenToWorldCoordinates(point));
                if (result.NotNullAny())
                {
                    var handles = result.Select(c => c.Handle);
                    Logger.Debug("Highlighted handles: " + string.Join(", ", handles));
                }
            }
        }

        public bool TrackMouse(Point point)
        {
            Logger.Trace("TrackMouse");
            if (!IsStartCommandOk) return false;

            try
            {
                // Tracking runs only while a command waits for point input; in any other mode the
                // method returns false.
                if (CadCommands?.Context.CommandMode.HasFlag(CommandModeFlags.Point) == true)
                {
                    Logger.Trace("TrackCoordinates");
                    CadCommands?.Context.TrackCoordinates((int)point.X, (int)point.Y);
                    return true;
                }
            }
            catch (Exception ex)
            {
                // If tracking throws, a SetPoint at the same position tries to end point input; if
                // that also fails, it is logged as fatal and the method returns false.
                try
                {
                    Logger.Warn(ex, "SetPoint to finish point input");
                    CadCommands?.Context.SetPoint((int)point.X, (int)point.Y);
                }
                catch (Exception ex2)
                {
                    Logger.Fatal(ex2, "TrackMouse");
                }
            }

            return false;
        }

        public virtual void OnStartDrag(Point startPoint, MouseButton mouseDownKey, ModifierKeys modifiers)
        {
            Logger.Trace("OnStartDrag");
            if (!IsStartCommandOk) return;

            // A left drag moves the hovered stamp; with Shift the "Destination" property is
            // modified instead of "Position". Values are passed as null, and the coordinates are
            // refreshed afterwards.
            if (mouseDownKey == MouseButton.Left && IsAboveStamp && CanDragStamps)
            {
                var draggedProperty = modifiers.HasFlag(ModifierKeys.Shift) ? "Destination" : "Position";
                CadCommands.CharacteristicStampModify("Handle", HoveredStamp, draggedProperty, null, null);

                Logger.Info("Stamp " + HoveredStamp + " dragged to new location");
                DocumentVersionViewModel.UpdateCoordinates();
            }

            // A right drag orbits the view only when 3D mode is enabled in the settings.
            if (mouseDownKey == MouseButton.Right && DocumentVersionViewModel.SettingsManager.Mode3DEnabled)
            {
                CadCommands.ViewerOrbit3d(ScreenToWorldCoordinates(startPoint));
            }
        }

        public virtual void OnKeyDown(KeyEventArgs e, ModifierKeys modifiers)
        {
            Logger.Debug($"{nameof(OnKeyDown)} {e.Key}");
            if (!IsStartCommandOk) return;

            // Escape works through a priority chain: cancel a pending point command, else finish a
            // cursor-stacked tool, else clear a non-empty selection in stamp-dragging tools, else
            // finish the tool. Once IsStartCommandOk passes, Escape is always marked handled.
            if (e.Key == Key.Escape)
            {
                if (CadCommands?.Context.CommandMode.HasFlag(CommandModeFlags.Point) == true)
                {
                    CadCommands.Context.CancelCommand();
                    e.Handled = true;
                }
                else if (IsCursorStacked)
                {
                    SetToolFinished();
                    e.Handled = true;
                }
                else if (SelectionService.GetSelected(DocumentVersionViewModel.DocumentVersion).Any() && CanDragStamps)
                {
                    SelectionService.ResetSelection(DocumentVersionViewModel.DocumentVersion);
                    e.Handled = true;
                }
                else
                {
                    SetToolFinished();
                    e.Handled = true;
                }
            }
        }

        public virtual void OnKeyDownBase(KeyEventArgs e, ModifierKeys modifiers)
        {
            Logger.Debug($"{nameof(OnKeyDownBase)} {e.Key}");
            // Unlike OnKeyDown, this handler does not check IsStartCommandOk first.
            switch (e.Key)
            {
                case Key.Back:
                case Key.Delete:
                    PublishEvent(new DeleteSelectedCharacteristicEvent());
                    break;

                case Key.F5:
                    CadCommands.ViewerRegen();
                    break;

                case Key.A:
                    if (modifiers.HasFlag(ModifierKeys.Control))
                    {
                        // Ctrl+A selects every characteristic that passes the UI filter, or all of
                        // them when no filter is set.
                        var charList = CharacteristicLogic.GetReadonly(DocumentVersionViewModel.DocumentVersion).Where(c => DocumentVersionViewModel.UiFilter?.MatchFilter(c, false) ?? true).ToArray();
                        SelectionService.SetSelection(DocumentVersionViewModel.DocumentVersion, charList);
                    }

                    break;
            }
        }

        public virtual void OnKeyUp(KeyEventArgs e, ModifierKeys modifiers)
        {
        }

        protected void SelectCharacteristics(SelectFunctionEnum function, ModifierKeys modifiers, Point point)
        {
            // DisableDragging is always set. Shift adds to the selection, Ctrl removes from it,
            // and Shift wins when both are held; with no modifier a single stamp replaces the
            // selection.
            var selectOption = SelectOptionFlags.DisableDragging;
            if (modifiers.HasFlag(ModifierKeys.Shift))
            {
                selectOption |= SelectOptionFlags.Add;
            }
            else if (modifiers.HasFlag(ModifierKeys.Control))
            {
                selectOption |= SelectOptionFlags.Remove;
            }
            else
            {
                selectOption |= SelectOptionFlags.Single;
            }

            var result = CadCommands.CharacteristicStampSelect(function, selectOption, "SelectedStamps", ScreenToWorldCoordinates(point));
            if (result != null)
            {
                var handles = result.Select(i => i.Handle);
                // Stamp handles are mapped back to characteristics of the current document version
                // before the selection is set.
                var charList = CharacteristicLogic.Get(DocumentVersionViewModel.DocumentVersion, handles);
                if (charList != null)
                {
                    SelectionService.SetSelection(DocumentVersionViewModel.DocumentVersion, charList);
                    // Only the last characteristic is presented: with 3 items, Skip(2) leaves the
                    // third; with none, Skip(0) of an empty sequence presents nothing.
                    Workspace.ListViewModel.PresentFirst(charList.Skip(Math.Max(0, charList.Count() - 1)));
                }
            }
        }

        public bool IsStartCommandOk
        {
            get
            {
                // True only when the tool is not disposed and CadCommands is bound with loading
                // finished; each false read logs a warning.
                var result = false;
                if (!IsDisposed)
                {
                    result = CadCommands is { LoadingFinished: true };
                }

                if (!result)
                {
                    Logger.Warn("IsStartCommandOk is false");
                }

                return result;
            }
        }

        protected void SetCursor(Cursor cursor)
        {
            CursorChanged?.Invoke(this, new CursorChangedEventArgs(cursor));
        }

        private void ResetCursor()
        {
            // The Reset state carries no cursor, so the listener decides what to restore.
            CursorChanged?.Invoke(this, new CursorChangedEventArgs(CursorChangedEventArgs.State.Reset, null));
        }

        protected void SetToolFinished()
        {
            ToolFinished?.Invoke(this, new ToolFinishedEventArgs());
        }

        public virtual void InitializeTool()
        {
            Logger.Debug($"{nameof(InitializeTool)}");
            // IsActive is set before the tool's cursor is announced, and cleared only after the
            // reset in UnInitializeTool.
            IsActive = true;
            SetCursor(Cursor);
        }

        public virtual void UnInitializeTool()
        {
            Logger.Debug($"{nameof(UnInitializeTool)}");
            ResetCursor();
            IsActive = false;
        }

        #region ZoomingMembers

        public ICommand ZoomToExtentsCommand { get; }

        public ICommand ZoomOutCommand { get; }

        public ICommand ZoomInCommand { get; }

        private void ZoomToExtents(object? parameter)
        {
            Logger.Trace("ZoomToExtents");
            // A synced document with a non-zero native pointer is zoomed directly, and an update
            // event is published so its view redraws; otherwise the own viewer is zoomed. The
            // other zoom and dolly helpers below branch the same way.
            if (SyncedDocument != null && SyncedDocument.NativeDatabasePtr != IntPtr.Zero)
            {
                CadCommands.ViewerZoomExtentsSyncedDocument(SyncedDocument.NativeDatabasePtr);
                PublishEvent(new CadDocumentViewUpdateRequiredEvent(SyncedDocument, false));
            }
            else
            {
                CadCommands.ViewerZoomExtents();
            }
        }

        private void ZoomOut(object? parameter)
        {
            Logger.Trace("ZoomOut");
            if (SyncedDocument != null && SyncedDocument.NativeDatabasePtr != IntPtr.Zero)
            {
                CadCommands.ViewerZoomFactorSyncedDocument(SyncedDocument.NativeDatabasePtr, 1 - ZoomFactor);
                PublishEvent(new CadDocumentViewUpdateRequiredEvent(SyncedDocument, false));
            }
            else
            {
                CadCommands.ViewerZoomFactor(1 - ZoomFactor);
            }
        }

        private void ZoomIn(object? parameter)
        {
            Logger.Trace("ZoomIn");
            if (SyncedDocument != null && SyncedDocument.NativeDatabasePtr != IntPtr.Zero)
            {
                CadCommands.ViewerZoomFactorSyncedDocument(SyncedDocument.NativeDatabasePtr, 1 + ZoomFactor);
                PublishEvent(new CadDocumentViewUpdateRequiredEvent(SyncedDocument, false));
            }
            else
            {
                CadCommands.ViewerZoomFactor(1 + ZoomFactor);
            }
        }

        protected void ViewerZoomFactorToPoint(double factor, Point3D point)
        {
            Logger.Trace("ViewerZoomFactorToPoint");
            if (SyncedDocument != null && SyncedDocument.NativeDatabasePtr != IntPtr.Zero)
            {
                CadCommands.ViewerZoomFactorToPointSyncedDocument(SyncedDocument.NativeDatabasePtr, factor, point);
                PublishEvent(new CadDocumentViewUpdateRequiredEvent(SyncedDocument, false));
            }
            else
            {
                CadCommands.ViewerZoomFactorToPoint(factor, point);
            }
        }

        protected void ViewerDolly(Point3D startPoint, Point3D endPoint)
        {
            Logger.Trace("ViewerDolly");
            if (SyncedDocument != null && SyncedDocument.NativeDatabasePtr != IntPtr.Zero)
            {
                CadCommands.ViewerDollySyncedDocument(SyncedDocument.NativeDatabasePtr, startPoint, endPoint);
                PublishEvent(new CadDocumentViewUpdateRequiredEvent(SyncedDocument, false));
            }
            else
            {
                CadCommands.ViewerDolly(startPoint, endPoint);
            }
        }

        private void ZoomWheelDocument(double zoomFactor, Point3D point)
        {
            // The first wheel notch starts a run; notches that arrive while a run is active only
            // multiply the wanted factor and move the zoom point. Example: two quick notches up
            // give wanted 1.1111 and then 1.2346; after the first step actual is 1.1111, so the
            // next step applies 1.2346 / 1.1111 = 1.1111.
            lock (_lockZoom)
            {
                _zoomPoint = point;
                if (!_isZooming)
                {
                    Logger.Trace("NewZooming");
                    _isZooming = true;
                    _actualZoomFactor = 1;
                    _wantedZoomFactor = zoomFactor;
                    ZoomWheel(zoomFactor);
                }
                else
                {
                    _wantedZoomFactor *= zoomFactor;
                }
            }
        }

        private void ZoomWheel(double zoomFactor)
        {
            Logger.Trace("{0} (zoomLevel {1} )", nameof(ZoomWheel), zoomFactor);

            lock (_lockZoom)
            {
                // The run ends once the applied product is within 0.0001 of the requested one;
                // _isZooming is cleared so the next notch starts a new run.
                if (Math.Abs(_wantedZoomFactor - _actualZoomFactor) < 0.0001)
                {
                    Logger.Trace("ZoomingFinished");
                    _isZooming = false;
                    return;
                }
            }

            Commander.BeginRun(() =>
            {
                // Each step applies its factor at the latest point, updates the applied product
                // and recurses with the remaining ratio; the lock is taken again by the same
                // thread in the nested call, which Monitor allows.
                lock (_lockZoom)
                {
                    ViewerZoomFactorToPoint(zoomFactor, _zoomPoint);
                    _actualZoomFactor *= zoomFactor;
                    Logger.Trace("Recursion Zoom");
                    ZoomWheel(_wantedZoomFactor / _actualZoomFactor);
                }
            });
        }

        #endregion ZoomingMembers

        public virtual void OnDocumentChanged(DocumentVersionViewModel document)
        {
            // Any active command on the previous document is cancelled before switching; with no
            // CadCommands, null != None is true but the null-conditional call does nothing.
            if (CadCommands?.Context?.CommandMode != Cad.Contract.CommandModeFlags.None)
            {
                CadCommands?.Context?.CancelCommand();
            }

            DocumentVersionViewModel = document;
            // The command object is fetched from the scoper for the new document version, or
            // cleared when the document is null.
            CadCommands = DocumentVersionViewModel == null ? null : CadCommandsScoper.Get(DocumentVersionViewModel.DocumentVersion);
        }

        public virtual void Cancel()
        {
            // Unlike OnDocumentChanged, this dereferences CadCommands and Context without a null
            // check, so it assumes a document is bound.
            CadCommands.Context.CancelCommand();
        }
    }
}
