/*
 * Marks each tag item in a submenu as assigned or not, just before the submenu shows. It walks up
 * the visual tree from the menu item to the enclosing ContextMenu. It uses that menu's DataContext
 * as the contract, then passes it to every CharacteristicTagViewModel among the submenu's items.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using System.Windows.Media;
using Telvatec.Syretia.Ui.ViewModels;


namespace Telvatec.Syretia.Ui.InfraConvertWpf.Behavior
{
	public class CharacteristicTagContextMenuBehavior : Behavior<MenuItem>
	{
		private ICharacteristicsEditTagsContract _characteristicsEditTagsContract;


		protected override void OnAttached()
		{
			base.OnAttached();

			AssociatedObject.SubmenuOpened += AssociatedObjectOnSubmenuOpened;
		}

		private void AssociatedObjectOnSubmenuOpened(object sender, RoutedEventArgs e)
		{
			var parentMenuItem = sender as MenuItem;
			// Only submenus built from an ItemsSource are handled. Menu items declared directly in
			// XAML are skipped.
			if (parentMenuItem?.ItemsSource != null)
			{
				// Traverse the entire ContextMenu to find the correct DataContext
				DependencyObject parent = parentMenuItem;
				ContextMenu contextMenu = null;

				// The loop starts with the menu item's parent and stops at the first ContextMenu
				// found. If it reaches the root, GetParent returns null, contextMenu stays null,
				// and the loop ends.
				while (parent != null)
				{
					parent = VisualTreeHelper.GetParent(parent);
					contextMenu = parent as ContextMenu;
					if (contextMenu != null)
					{
						break;
					}
				}

				// The field is overwritten on every opening. It becomes null when no ContextMenu
				// was found or its DataContext is not the contract, and then no item is touched.
				_characteristicsEditTagsContract = contextMenu?.DataContext as ICharacteristicsEditTagsContract;

				if (_characteristicsEditTagsContract != null)
				{
					foreach (var item in parentMenuItem.ItemsSource)
					{
						// Items of any other type are skipped.
						if (item is CharacteristicTagViewModel viewModel)
						{
							viewModel.SetAssigned(_characteristicsEditTagsContract);
						}
					}
				}
			}
		}
	}
}
