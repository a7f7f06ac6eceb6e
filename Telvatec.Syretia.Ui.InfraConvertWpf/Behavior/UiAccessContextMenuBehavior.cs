/*
 * Closes a context menu as soon as it opens if the menu is disabled.
 */
using System.Windows.Controls;
using System.Windows.Interactivity;


namespace Telvatec.Syretia.Ui.InfraConvertWpf.Behavior
{
	public class UiAccessContextMenuBehavior : Behavior<ContextMenu>
	{
		protected override void OnAttached()
		{
			base.OnAttached();

			AssociatedObject.Opened += (sender, args) =>
			{
				if (AssociatedObject.IsEnabled == false)
				{
					AssociatedObject.IsOpen = false;
				}
			};
		}
	}
}
