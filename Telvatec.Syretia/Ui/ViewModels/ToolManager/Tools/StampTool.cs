using System;
using System.Windows;
using System.Windows.Input;
using Telvatec.Syretia.CrossCutting.DataClasses;
using Telvatec.Syretia.Logic.CadCommands.Contract;
using Telvatec.Syretia.Logic.DataAnalyzer;
using Telvatec.Syretia.Ui.SharedViewModels;
using Telvatec.Syretia.Ui.SharedViews;
using Ninject;

namespace Telvatec.Syretia.Ui.ViewModels.ToolManager.Tools
{
    /// <summary>
    /// Turns CAD texts into stamped characteristics: a click takes the text under the cursor, a
    /// left drag the texts in the spanned area. The data analyzer reads them and creates the
    /// characteristics, as the chosen stamp class when one is set. A double click where there is
    /// no text opens the dialog for typing a characteristic, which is stamped at that place.
    /// </summary>
    public class StampTool : ToolBase
    {
        private CharacteristicClassViewModel _stampAsClass;
        private ICommand _resetCommand;
        private bool _clickFoundText;

        [Inject]
        public IDataAnalyzer DataAnalyzer { get; set; }

        /// <summary>
        /// The classes, special categories and tags the tool's dialog offers.
        /// </summary>
        [Inject]
        public CharacteristicClassesViewModel CharacteristicClasses { get; set; }

        [Inject]
        public SpecialCategoriesViewModel SpecialCategories { get; set; }

        [Inject]
        public CharacteristicTagsViewModel CharacteristicTags { get; set; }

        public override string Name => ToolEnum.ConversionTool.ToString();

        public override Cursor Cursor => TelvatecCursors.Cross;

        public override bool IsCursorStacked => false;

        protected override bool CanHighlightCharacteristics => true;

        /// <summary>
        /// The class the new characteristics get; null lets the analyzer decide.
        /// </summary>
        public CharacteristicClassViewModel StampAsClass
        {
            get => _stampAsClass;
            set => SetProperty(ref _stampAsClass, value);
        }

        public ICommand ResetCommand => _resetCommand ??= new DirectCommand(_ => Reset());

        public void Reset()
        {
            StampAsClass = null;
            // The class entries read the stamp class only when told, so each is refreshed.
            foreach (var characteristicClass in CharacteristicClasses.Classes)
            {
                characteristicClass.UpdateCurrentStampClass();
            }
        }

        public override void OnMouseLeftSingleClick(Point position, ModifierKeys modifiers)
        {
            if (!IsStartCommandOk)
            {
                return;
            }

            _clickFoundText = Stamp(SelectFunctionEnum.Set, SelectOptionFlags.Single, position, false);
        }

        /// <summary>
        /// The click before a double click has stamped the text under the cursor already; only
        /// where it found none is the dialog opened.
        /// </summary>
        public override void OnMouseLeftDoubleClick(Point position, ModifierKeys modifiers, bool capsLock)
        {
            if (!IsStartCommandOk || _clickFoundText)
            {
                return;
            }

            CreateNewCharacteristic(ScreenToWorldCoordinates(position));
        }

        public override void OnStartDrag(Point startPoint, MouseButton mouseDownKey, ModifierKeys modifiers)
        {
            if (!IsStartCommandOk)
            {
                return;
            }

            base.OnStartDrag(startPoint, mouseDownKey, modifiers);
            if (mouseDownKey != MouseButton.Left)
            {
                return;
            }

            Stamp(SelectFunctionEnum.MouseClickDragToEnd, SelectOptionFlags.DisableDragging, startPoint, true);
        }

        /// <summary>
        /// True when CAD text was found at the place, or reading it failed and was reported.
        /// </summary>
        private bool Stamp(SelectFunctionEnum function, SelectOptionFlags options, Point position, bool areaSelection)
        {
            try
            {
                CadCommands.SelectionSelect(function, options, StampingSelectionSet, ScreenToWorldCoordinates(position));
                var cadElements = CadCommands.TextParserAnalyzeSelection(StampingSelectionSet);
                if (cadElements != null && cadElements.Count > 0)
                {
                    DataAnalyzer.Analyze(cadElements, DocumentVersionViewModel.DocumentVersion, StampAsClass?.CharacteristicClass, areaSelection);
                    return true;
                }
            }
            catch (Exception ex)
            {
                DialogService.ShowExceptionDialog(ex);
                return true;
            }
            finally
            {
                CadCommands.SelectionSetClear(StampingSelectionSet);
            }

            return false;
        }

        /// <summary>
        /// The typed text is read as drawing text is and becomes a characteristic with its stamp at
        /// the point; a cancelled or empty dialog creates nothing.
        /// </summary>
        private void CreateNewCharacteristic(Point3D point)
        {
            var dialog = ViewModelFactory.CreateNewCharacteristicViewModel();
            if (DialogService.ShowCustomDialog(dialog)?.DialogResult != true || string.IsNullOrWhiteSpace(dialog.InputText))
            {
                return;
            }

            try
            {
                DataAnalyzer.Analyze(dialog.InputText, point, DocumentVersionViewModel.DocumentVersion, StampAsClass?.CharacteristicClass);
            }
            catch (Exception ex)
            {
                DialogService.ShowExceptionDialog(ex);
            }
        }
    }
}
