/*
 * Lets the user put the chosen characteristic tag on stamps picked in the CAD view, either by
 * clicking or by dragging. Both mouse handlers select stamps into one named selection set and pass
 * the result to AddToTag. AddToTag looks up the characteristics of the current document version
 * for the picked handles and adds the tag to them. The chosen tag falls back to the first
 * available tag when a project opens, and also when the tag list changes and no longer contains
 * it.
 */
using Telvatec.Syretia.Logic;
using Telvatec.Syretia.Logic.CadCommands.Contract;
using Telvatec.Syretia.Logic.Events;
using Telvatec.Syretia.Ui.SharedViews;
using Ninject;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataClasses;

namespace Telvatec.Syretia.Ui.ViewModels.ToolManager.Tools
{
    public class AddTagTool : ToolBase, ISubscriber<ProjectOpenedEvent>, ISubscriber<CharacteristicTagsUpdatedEvent>
    {
        /// <summary>
        /// Name of the CAD selection set that both mouse handlers select into.
        /// </summary>
        private readonly string _addTagSelectionSet = "AddTag";
        /// <summary>
        /// Stays null until a project opens or the tag list updates, and may be null again if no
        /// tags exist; while it is null, AddToTag does nothing.
        /// </summary>
        private CharacteristicTagViewModel _selectedCharacteristicTag;

        [Inject]
        public ICharacteristicTagLogic CharacteristicTagLogic { get; set; }

        [Inject]
        public CharacteristicTagsViewModel CharacteristicTags { get; set; }

        public override string Name => "AddTagTool";
        public override Cursor Cursor => TelvatecCursors.AddTag;
        public override bool IsCursorStacked => false;

        public CharacteristicTagViewModel SelectedCharacteristicTag
        {
            get { return _selectedCharacteristicTag; }
            set { SetProperty(ref _selectedCharacteristicTag, value); }
        }

        /// <summary>
        /// Returns without effect on a null selection or when no tag is chosen. Picked handles are
        /// mapped to characteristics of the current document version, and a null or empty lookup
        /// also leaves everything unchanged.
        /// </summary>
        private void AddToTag(ICollection<CadSelectedItem> selectedItems)
        {
            if (selectedItems is null)
            {
                return;
            }

            var characteristicTag = SelectedCharacteristicTag?.CharacteristicTag;
            if (characteristicTag is null)
            {
                return;
            }
            var handles = selectedItems.Select(i => i.Handle);
            var characteristics = CharacteristicLogic.Get(DocumentVersionViewModel.DocumentVersion, handles);
            if (characteristics?.Any() == true)
            {
                // A tag whose Id is Guid.Empty is not added; it acts as a marker that removes
                // every tag from the picked characteristics.
                if (characteristicTag.Id == Guid.Empty)
                {
                    // LÖSCHEN
                    CharacteristicTagLogic.RemoveAllTags(characteristics);
                }
                else
                {
                    CharacteristicTagLogic.Add(characteristicTag, characteristics);
                }
            }
        }

        /// <summary>
        /// Only a left-button drag, and only while the start command is allowed, selects stamps
        /// from the drag start with SelectAll.
        /// </summary>
        public override void OnStartDrag(Point startPoint, MouseButton mouseDownKey, ModifierKeys modifiers)
        {
            if (!IsStartCommandOk || mouseDownKey != MouseButton.Left)
            {
                return;
            }
            var selItems = CadCommands.CharacteristicStampSelect(SelectFunctionEnum.MouseClickDragToEnd, SelectOptionFlags.SelectAll, _addTagSelectionSet, ScreenToWorldCoordinates(startPoint));
            AddToTag(selItems);
        }

        public override void OnMouseLeftSingleClick(Point mousePoint, ModifierKeys modifiers)
        {
            if (!IsStartCommandOk)
            {
                return;
            }

            var selItems = CadCommands.CharacteristicStampSelect(SelectFunctionEnum.MouseClick, SelectOptionFlags.SelectAll, _addTagSelectionSet, ScreenToWorldCoordinates(mousePoint));
            AddToTag(selItems);
        }

        /// <summary>
        /// Picks the first tag of the newly opened project, or null when it has none.
        /// </summary>
        public void OnEventHandler(ProjectOpenedEvent e)
        {
            SelectedCharacteristicTag = CharacteristicTags.CharacteristicTags.FirstOrDefault();
        }

        public void OnEventHandler(CharacteristicTagsUpdatedEvent e)
        {
            // Keeps the user's choice while it is still in the refreshed list; otherwise falls
            // back to the first tag, or null for an empty list.
            if (!CharacteristicTags.CharacteristicTags.Contains(SelectedCharacteristicTag))
            {
                SelectedCharacteristicTag = CharacteristicTags.CharacteristicTags.FirstOrDefault();
            }
        }
    }
}
