/*
 * Lets the user pick the CAD element in a target document version that should receive a source
 * characteristic; a MergeSelectionEvent supplies both versions and that characteristic. A plain
 * click selects and analyzes at once. Ctrl-clicks build up a multi-selection, which Enter or
 * ApplyCommand analyzes as one element and Escape or CancelCommand discards. AnalyzeSelection
 * moves the characteristic onto the parsed element and finishes the tool. A double click where
 * nothing usable is found creates a new characteristic at that point instead.
 */
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataClasses;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.Logic;
using Telvatec.Syretia.Logic.CadCommands.Contract;
using Telvatec.Syretia.Ui.Interactivity.Contract;
using Telvatec.Syretia.Ui.SharedViews;
using Telvatec.Syretia.Ui.SharedViewModels;
using Telvatec.Syretia.Ui.ViewModels.BaseClasses;
using Telvatec.Syretia.Ui.ViewModels.Events;
using Ninject;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Telvatec.Syretia.Ui.ViewModels.ToolManager.Tools
{
    public class MergeSelectionTool : ToolBase, ISubscriber<MergeSelectionEvent>
    {
        /// <summary>
        /// Holds the user's picks; AnalyzeSelection parses this whole set as one element.
        /// </summary>
        private const string MergeSelectionSet = "MergeCharacteristics";
        /// <summary>
        /// Set only through OnEventHandler. They must be present before any analysis or double
        /// click, because AnalyzeSelection reads the target's Id and the source's original text.
        /// </summary>
        private Characteristic _sourceCharacteristic;
        private DocumentVersion _sourceDocumentVersion;
        private DocumentVersion _targetDocumentVersion;
        /// <summary>
        /// Count of elements in the last selection, exposed for binding; zero when nothing is
        /// picked or after Cancel.
        /// </summary>
        private int _selectedCharacteristics;
        private bool _multiSelect;
        private ICommand _applyCommand;
        private ICommand _cancelCommand;

        /// <summary>
        /// Calling Cancel after the base initialization means each activation starts with
        /// multi-select off, the highlight and stamping sets cleared and the count at zero.
        /// </summary>
        public override void InitializeTool()
        {
            base.InitializeTool();
            Cancel();
        }

        [Inject]
        public ICompareLogic CompareLogic { get; set; }

        public int SelectedCharacteristics
        {
            get { return _selectedCharacteristics; }
            set { SetProperty(ref _selectedCharacteristics, value); }
        }

        public bool MultiSelect
        {
            get { return _multiSelect; }
            set { SetProperty(ref _multiSelect, value); }
        }

        public override string Name
        {
            get { return ToolEnum.Merging.ToString(); }
        }

        public override Cursor Cursor
        {
            get { return TelvatecCursors.StampMerge; }
        }

        public override bool IsCursorStacked
        {
            get { return false; }
        }

        /// <summary>
        /// Hover highlighting is switched off while a Ctrl multi-selection is being built.
        /// </summary>
        protected override bool CanHighlightCharacteristics
        {
            get { return !MultiSelect; }
        }

        public override void OnStartDrag(Point startPoint, MouseButton mouseDownKey, ModifierKeys modifiers)
        {
            if (!IsStartCommandOk || mouseDownKey != MouseButton.Left)
            {
                return;
            }

            SelectPoint(SelectFunctionEnum.MouseClickDragWindow, startPoint, modifiers);
        }

        public override void OnMouseLeftSingleClick(Point position, ModifierKeys modifiers)
        {
            // Clicks while the start command is not allowed, or over a stamp, go straight to the
            // base click handling.
            if (!IsStartCommandOk || IsAboveStamp)
            {
                base.OnMouseLeftSingleClick(position, modifiers);
                return;
            }

            try
            {
                // SelectPoint returns false while Ctrl picks are still being collected, so the
                // base click handling also runs for those clicks.
                if (!SelectPoint(SelectFunctionEnum.MouseClick, position, modifiers))
                {
                    base.OnMouseLeftSingleClick(position, modifiers);
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }

        /// <summary>
        /// Returns true when the click is fully handled, meaning an empty selection or an analyzed
        /// single pick. Returns false when the start command is not allowed or more Ctrl picks are
        /// expected.
        /// </summary>
        private bool SelectPoint(SelectFunctionEnum selectFunction, Point position, ModifierKeys modifiers)
        {
            if (!IsStartCommandOk)
            {
                return false;
            }

            var selectOptionFlags = SelectOptionFlags.ClearHighlighted;
            // The first Ctrl-click sees MultiSelect false and clears the old selection, and later
            // Ctrl-clicks append; for example, Ctrl-click A then Ctrl-click B leaves {A, B} with a
            // count of 2.
            if (modifiers.HasFlag(ModifierKeys.Control))
            {
                if (MultiSelect)
                {
                    selectOptionFlags |= SelectOptionFlags.AppendToSelection;
                }
                else
                {
                    selectOptionFlags |= SelectOptionFlags.ClearOldSelection;
                }
                MultiSelect = true;
            }
            else
            {
                // A plain click replaces the selection using SelectAll and leaves multi-select
                // mode.
                selectOptionFlags |= SelectOptionFlags.SelectAll;
                MultiSelect = false;
                SelectedCharacteristics = 0;
            }

            var selectedCharacteristics = CadCommands.SelectionSelect(selectFunction, selectOptionFlags, MergeSelectionSet, ScreenToWorldCoordinates(position));
            SelectedCharacteristics = selectedCharacteristics.Count;
            // An empty pick ends multi-select and counts as handled, so no base handling or
            // analysis follows.
            if (SelectedCharacteristics == 0)
            {
                MultiSelect = false;
                return true;
            }
            if (MultiSelect)
            {
                return false;
            }

            // A single plain pick is analyzed right away; its result is not passed on, and the
            // click counts as handled either way.
            AnalyzeSelection();
            return true;
        }

        public override void OnMouseLeftDoubleClick(Point position, ModifierKeys modifiers, bool capsLock)
        {
            if (!IsStartCommandOk)
            {
                return;
            }

            // Uses whole-pixel coordinates. The same world point serves both the selection and any
            // new characteristic created below.
            var point3D = CadCommands.Context.ScreenToWorldCoordinates((int)position.X, (int)position.Y);
            CadCommands.CharacteristicSelect(SelectFunctionEnum.MouseClick, SelectOptionFlags.SelectAll, MergeSelectionSet, point3D);
            // A false result means no element was found, the element had no text, or an error
            // occurred, and in those cases a new characteristic is created here. A target version
            // that differs from the open one returns true, so nothing is created.
            if (!AnalyzeSelection())
            {
                CreateNewCharacteristic(point3D);
            }
        }

        /// <summary>
        /// Only non-null values overwrite, so one event can update some of the three values while
        /// the others keep what earlier events set.
        /// </summary>
        public void OnEventHandler(MergeSelectionEvent e)
        {
            if (e.SourceDocumentVersion != null)
            {
                _sourceDocumentVersion = e.SourceDocumentVersion;
            }

            if (e.TargetDocumentVersion != null)
            {
                _targetDocumentVersion = e.TargetDocumentVersion;
            }

            if (e.SourceCharacteristic != null)
            {
                _sourceCharacteristic = e.SourceCharacteristic;
            }
        }

        public override void OnKeyDown(KeyEventArgs e, ModifierKeys modifiers)
        {
            if (!IsStartCommandOk)
            {
                return;
            }

            // Enter and Escape act only in multi-select mode; in all other cases the key goes to
            // the base handling.
            if (MultiSelect && e.Key == Key.Return)
            {
                AnalyzeSelection();
                e.Handled = true;
            }
            else if (MultiSelect && e.Key == Key.Escape)
            {
                Cancel();
                e.Handled = true;
            }
            else
            {
                base.OnKeyDown(e, modifiers);
            }
        }

        /// <summary>
        /// Resets multi-select before the base cancel, then clears the highlight and stamping sets
        /// and zeroes the count.
        /// </summary>
        public override void Cancel()
        {
            MultiSelect = false;
            base.Cancel();
            CadCommands.SelectionSetClear(HighlightSelectionSet);
            CadCommands.SelectionSetClear(StampingSelectionSet);
            SelectedCharacteristics = 0;
        }

        private void CreateNewCharacteristic(Point3D point3D)
        {
            CompareLogic.TransferCharacteristic(_sourceCharacteristic, _sourceDocumentVersion, _targetDocumentVersion, point3D);
            SetToolFinished();
        }

        private bool AnalyzeSelection()
        {
            // Merging works only while the target version is the one open in the view. Otherwise
            // an info dialog appears and true is returned, which stops a double click from
            // creating a characteristic.
            if (_targetDocumentVersion.Id != DocumentVersionViewModel.DocumentVersion.Id)
            {
                var messageBoxSettings = new MessageBoxSettings
                {
                    Icon = MessageBoxImage.Information,
                    Message = Localization.GetLocalizedStringFromResource("UIResources", "MergeNotPossibleInDocumentVersionMessage"),
                    DialogTitle = Localization.GetLocalizedStringFromResource("UIResources", "MergeNotPossibleInDocumentVersionTitle")
                };
                DialogService.ShowInfoDialog(messageBoxSettings);
                return true;
            }
            try
            {
                // The whole merge set is parsed as a single element, and only the first result is
                // used.
                var result = CadCommands.TextParserAnalyzeSelectionAsOne(MergeSelectionSet);
                var targetCadElement = result.FirstOrDefault();
                if (targetCadElement == null)
                {
                    return false;
                }

                if (!string.IsNullOrWhiteSpace(targetCadElement.Text))
                {
                    // If the source's original CAD text equals the target text with geometry
                    // markings stripped, the unchanged transfer is used; any difference selects
                    // the edited transfer.
                    if (_sourceCharacteristic.OriginalCadText == targetCadElement.Text.WithoutGeomMarkings())
                    {
                        CompareLogic.TransferToUnchangedCadElement(_sourceDocumentVersion, _targetDocumentVersion, _sourceCharacteristic, targetCadElement);
                    }
                    else
                    {
                        CompareLogic.TransferToEditedCadElement(_sourceDocumentVersion, _targetDocumentVersion, _sourceCharacteristic, targetCadElement);
                    }
                    // After a transfer the tool ends and the merge set is cleared; returning true
                    // keeps a double click from also creating a characteristic.
                    SetToolFinished();
                    CadCommands.SelectionSetClear(MergeSelectionSet);
                    return true;
                }

                // An element with empty or whitespace text clears the set and yields false, so a
                // double click goes on to create a new characteristic.
                CadCommands.SelectionSetClear(MergeSelectionSet);
            }
            catch (Exception ex)
            {
                // Errors are shown in a dialog and reported as false, which also lets a double
                // click go on to create a new characteristic.
                DialogService.ShowExceptionDialog(ex);
            }
            return false;
        }

        public ICommand ApplyCommand
        {
            get
            {
                // Created on first access and then reused.
                return _applyCommand ?? (_applyCommand = new RelayCommand(AnalyzeSelectionCommand));
            }
        }

        private void AnalyzeSelectionCommand(object items)
        {
            AnalyzeSelection();
        }

        public ICommand CancelCommand
        {
            get
            {
                return _cancelCommand ?? (_cancelCommand = new DirectCommand(CancelCommandAction));
            }
        }

        private void CancelCommandAction(object parameter)
        {
            Cancel();
        }
    }
}
