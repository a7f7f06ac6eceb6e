/*
 * Code-behind for a list of characteristic view models. Header clicks toggle sorting on the
 * CharacteristicListViewModel DataContext, and selection changes are passed on to it. During a
 * drag, the DragOver handlers mark one item with an insert position through Mark, with
 * _lastMarkedModel as the only marked item, and a drop asks the list model to move to that mark.
 * PresentedCharacteristic works as a one-shot request: the list scrolls to it on the dispatcher
 * and then clears it. A plain click on an already selected item is deferred from mouse-down to
 * mouse-up, so a multi-item drag can start first.
 */
using Telvatec.Syretia.Logic;
using Telvatec.Syretia.Ui.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Telvatec.Syretia.Ui.InfraConvertWpf.Views
{
	/// <summary>
	/// Interaction logic for CharacteristicListView.xaml.
	/// </summary>
	public partial class CharacteristicListView
	{
		public static readonly DependencyProperty PresentedCharacteristicProperty = DependencyProperty.Register(
			"PresentedCharacteristic", typeof (CharacteristicViewModel), typeof (CharacteristicListView), new PropertyMetadata(OnPresentedCharacteristicChanged));

		public CharacteristicListView()
		{
			// CharacteristicList exists only after this call, so the CollectionChanged
			// subscription must come after it; the subscription lets a pending
			// PresentedCharacteristic scroll once items arrive.
			InitializeComponent();

			((INotifyCollectionChanged) CharacteristicList.Items).CollectionChanged += CharacteristicList_CollectionChanged;
		}

		private void HeaderStampNumber_OnClick(object sender, RoutedEventArgs e)
		{
			var model = DataContext as CharacteristicListViewModel;
			if (model == null)
			{
				return;
			}

			// This is true only in the StampNumberDescending state, and then the stored state
			// becomes ascending; any other state, including a title sort, becomes
			// StampNumberDescending.
			var newSorting = model.CharacteristicCollectionSorting == CharacteristicListViewModel.CharacteristicCollectionSortings.StampNumberDescending;
			model.SortByStampNumber(newSorting);

			model.CharacteristicCollectionSorting = newSorting
				? CharacteristicListViewModel.CharacteristicCollectionSortings.StampNumberAscending
				: CharacteristicListViewModel.CharacteristicCollectionSortings.StampNumberDescending;
		}

		private void HeaderTitle_OnClick(object sender, RoutedEventArgs e)
		{
			var model = DataContext as CharacteristicListViewModel;
			if (model == null)
			{
				return;
			}

			// The same toggle applies to titles: TitleDescending gives true and leads to
			// TitleAscending, and every other state leads to TitleDescending.
			var newSorting = model.CharacteristicCollectionSorting == CharacteristicListViewModel.CharacteristicCollectionSortings.TitleDescending;
			model.SortByTitle(newSorting);

			model.CharacteristicCollectionSorting = newSorting
				? CharacteristicListViewModel.CharacteristicCollectionSortings.TitleAscending
				: CharacteristicListViewModel.CharacteristicCollectionSortings.TitleDescending;
		}

		private static void OnPresentedCharacteristicChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var view = d as CharacteristicListView;
			// Returns early when the value is cleared, which includes the reset done below, so
			// resetting does not queue another scroll.
			if (view?.PresentedCharacteristic == null)
			{
				return;
			}
			// The scroll runs later on the UI dispatcher rather than inside the property callback;
			// afterwards the property goes back to null, so each request runs only once.
			Application.Current.Dispatcher.BeginInvoke((Action) (() =>
			{
				view.CharacteristicList.ScrollIntoView(view.PresentedCharacteristic);
				view.PresentedCharacteristic = null;
			}));
		}

		private void CharacteristicList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// If a request is still pending, for example because its item was not yet in the list,
			// the next change to the items tries the scroll again and then clears the request.
			if (PresentedCharacteristic != null)
			{
				Application.Current.Dispatcher.BeginInvoke((Action) (() =>
				{
					CharacteristicList.ScrollIntoView(PresentedCharacteristic);
					PresentedCharacteristic = null;
				}));
			}
		}

		public CharacteristicViewModel PresentedCharacteristic
		{
			get { return (CharacteristicViewModel) GetValue(PresentedCharacteristicProperty); }
			set { SetValue(PresentedCharacteristicProperty, value); }
		}

		/// <summary>
		/// Required to prevent select-all-on-click behavior of multiselect listview.
		/// </summary>
		private void ListViewItem_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			var item = sender as ListBoxItem;
			// Only a single click on an item that is already selected, with neither Ctrl nor Shift
			// held, is intercepted; marking it handled keeps the selection as it is for now.
			if (item != null && item.IsSelected && e.ClickCount == 1 &&
				!Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl) &&
				!Keyboard.IsKeyDown(Key.LeftShift) && !Keyboard.IsKeyDown(Key.RightShift))
			{
				e.Handled = true;
				_delayedSelection = true;
			}
		}

		/// <summary>
		/// Required to prevent select-all-on-click behavior of multiselect listview.
		/// </summary>
		private void ListViewItem_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			var item = sender as ListBoxItem;
			// Runs only when mouse-down deferred the selection and no drag-over has cleared the
			// flag since then.
			if (item != null && _delayedSelection)
			{
				_delayedSelection = false;
				var model = DataContext as CharacteristicListViewModel;
				var charVm = item.DataContext as CharacteristicViewModel;
				// Without a first referenced CAD characteristic and its Version, the click leaves
				// the selection unchanged, although the flag is already reset.
				var doc = charVm?.Characteristic.ReferencedCadCharacteristics?.FirstOrDefault()?.Version;
				if (model == null || charVm == null || doc == null)
				{
					return;
				}
				// Evil hack to prevent select-all-on-click behavior
				var index = CharacteristicList.ItemContainerGenerator.IndexFromContainer(item);
				// SelectedIndex is set while the mode is Single so that only this item is chosen,
				// and then Extended restores multi-select.
				CharacteristicList.SelectionMode = SelectionMode.Single;
				CharacteristicList.SelectedIndex = index;
				CharacteristicList.SelectionMode = SelectionMode.Extended;
				Commander.BeginRun(() => { model.SelectionService.SetSelection(doc, new[] {charVm.Characteristic}); });
			}
		}

		private void ListViewItem_OnMouseMove(object sender, MouseEventArgs e)
		{
			var item = sender as ListBoxItem;
			if (item != null && e.LeftButton == MouseButtonState.Pressed)
			{
				// Any move with the left button down starts a drag with the ListBoxItem as its
				// data; DoDragDrop returns only when the drag ends.
				DragDrop.DoDragDrop(item, item, DragDropEffects.Move);
				return;
			}

			// Moving with the button released removes any leftover insert mark.
			ClearAllMarks();
		}

		private void ListViewItem_OnDragOver(object sender, DragEventArgs e)
		{
			// A drag passing over an item cancels the deferred click, so mouse-up does not reduce
			// the selection to one item.
			_delayedSelection = false;
			var item = sender as ListViewItem;
			if (item != null)
			{
				var model = item.DataContext as CharacteristicViewModel;
				if (model != null)
				{
					var mousePos = e.GetPosition(item);
					// The upper half marks before the item and the lower half marks after it; on a
					// 40-pixel item, Y 15 marks before and Y 25 marks after.
					if (mousePos.Y < item.ActualHeight / 2)
					{
						MarkBefore(model);
					}
					else
					{
						MarkAfter(model);
					}

					// Marking the event handled stops ancestors' ordinary DragOver handlers from
					// receiving it.
					e.Handled = true;
				}
			}
		}

		private void ListViewItem_OnDrop(object sender, DragEventArgs e)
		{
			var listModel = DataContext as CharacteristicListViewModel;
			if (listModel == null)
			{
				return;
			}

			// Nothing moves unless a drag-over has left a live mark; MoveTo gets the marked model,
			// and its InsertMarker gives the side.
			if ((_lastMarkedModel == null) || (_lastMarkedModel.InsertMarker == Position.No))
			{
				return;
			}

			listModel.MoveTo(_lastMarkedModel);

			ClearAllMarks();
		}

		private void CharacteristicList_OnDragOver(object sender, DragEventArgs e)
		{
			// Only data stored as List<CharacteristicViewModel> gets its items selected; the
			// ListBoxItem data from the mouse-move handler is not of that type.
			var items = e.Data.GetData(typeof (List<CharacteristicViewModel>)) as List<CharacteristicViewModel>;
			if (items != null)
			{
				foreach (var item in items)
				{
					item.IsSelected = true;
				}
			}

			var mousePos = e.GetPosition(CharacteristicList);
			// An empty list has no edge items, so the checks below are skipped.
			if (CharacteristicList.Items.Count == 0)
			{
				return;
			}
			var firstModel = CharacteristicList.Items.GetItemAt(0) as CharacteristicViewModel;
			if (firstModel != null)
			{
				// ContainerFromItem gives null when no container has been generated for the item,
				// and then no edge mark is set.
				var element = CharacteristicList.ItemContainerGenerator.ContainerFromItem(firstModel) as ListBoxItem;
				if (element != null)
				{
					// Positions are translated into list coordinates so they can be compared with
					// mousePos: the top of the first item here, and the bottom of the last item
					// below.
					var elementPos = element.TranslatePoint(new Point(0, 0), CharacteristicList);
					if (mousePos.Y < elementPos.Y)
					{
						MarkBefore(firstModel);
					}
				}
			}

			var lastModel = CharacteristicList.Items.GetItemAt(CharacteristicList.Items.Count - 1) as CharacteristicViewModel;
			if (lastModel != null)
			{
				var element = CharacteristicList.ItemContainerGenerator.ContainerFromItem(lastModel) as ListBoxItem;
				if (element != null)
				{
					var elementPos = element.TranslatePoint(new Point(0, element.ActualHeight), CharacteristicList);
					if (mousePos.Y > elementPos.Y)
					{
						MarkAfter(lastModel);
					}
				}
			}
		}

		/// <summary>
		/// At most one model shows a marker at a time; Mark, ClearAllMarks and the escape handling
		/// keep this field pointing at it or null.
		/// </summary>
		private CharacteristicViewModel _lastMarkedModel;
		/// <summary>
		/// This is set when mouse-down defers a click, and cleared on mouse-up or on drag-over.
		/// </summary>
		private bool _delayedSelection;

		/// <summary>
		/// A new target first clears the old marker, so two items never show markers together.
		/// </summary>
		private void Mark(CharacteristicViewModel model, Position position)
		{
			// Only update the position if the same element is marked.
			if (model == _lastMarkedModel)
			{
				model.InsertMarker = position;
				return;
			}

			// Remove mark if a different element is marked
			if (_lastMarkedModel != null)
			{
				_lastMarkedModel.InsertMarker = Position.No;
			}

			model.InsertMarker = position;
			_lastMarkedModel = model;
		}

		private void MarkBefore(CharacteristicViewModel model)
		{
			Mark(model, Position.Before);
		}

		private void MarkAfter(CharacteristicViewModel model)
		{
			// Marking after an item that has a successor becomes marking before that successor, so
			// each gap has one form; with A, B, C, after A marks B Before, and only C uses
			// Position.After.
			var idx = CharacteristicList.Items.IndexOf(model);

			// If model is not the last element, set mark at beginning of next element
			if (idx < CharacteristicList.Items.Count - 1)
			{
				var nextModel = CharacteristicList.Items[idx + 1] as CharacteristicViewModel;
				if (nextModel != null)
				{
					Mark(nextModel, Position.Before);
				}
			}
			else
				// Model is last element: put mark at end
			{
				Mark(model, Position.After);
			}
		}

		private void ClearAllMarks()
		{
			if (_lastMarkedModel != null)
			{
				_lastMarkedModel.InsertMarker = Position.No;
				_lastMarkedModel = null;
			}
		}

		private void CharacteristicList_OnQueryContinueDrag(object sender, QueryContinueDragEventArgs e)
		{
			// for escape key
			if (e.EscapePressed)
			{
				// Escape cancels the drag and removes the marker, since no drop will come to clear
				// it.
				e.Action = DragAction.Cancel;
				ClearAllMarks();
			}
		}

		private void CharacteristicList_OnContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			// Don't open context menu if mouse is over scrolling area (e.g. scrollbar).
			if (e.OriginalSource is ScrollViewer)
			{
				// Marking the event handled stops the menu from opening.
				e.Handled = true;
			}
		}

		private void CharacteristicList_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			var model = DataContext as CharacteristicListViewModel;
			if (model != null)
			{
				// Copies each ListView selection change into the list model, keeping only
				// CharacteristicViewModel items; both calls run even when one of the arrays is
				// empty.
				model.AddToSelection(e.AddedItems.OfType<CharacteristicViewModel>().ToArray());
				model.RemoveFromSelection(e.RemovedItems.OfType<CharacteristicViewModel>().ToArray());
			}
		}
	}
}
