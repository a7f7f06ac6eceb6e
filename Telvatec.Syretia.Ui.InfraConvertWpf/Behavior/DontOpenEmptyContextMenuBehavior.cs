using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;


namespace Telvatec.Syretia.Ui.InfraConvertWpf.Behavior
{
  /// <summary>
  /// Stops a context menu from opening when it has nothing visible to show.
  /// </summary>
  public class DontOpenEmptyContextMenuBehavior : Behavior<FrameworkElement>
  {
    protected override void OnAttached()
    {
      base.OnAttached();

      AssociatedObject.ContextMenuOpening += ContextMenuOpening;
    }

    protected override void OnDetaching()
    {
      base.OnDetaching();

      AssociatedObject.ContextMenuOpening -= ContextMenuOpening;
    }

    /// <summary>
    ///   Handles ContextMenuOpening for the associated object
    ///   Cancels the opening of the contect menu if there is no item in the ContextMenu
    ///   or all item in the ContextMenu is collapsed
    /// </summary>
    /// <param name="sender">The owner of the context menu</param>
    /// <param name="e">Event arguments</param>
    private void ContextMenuOpening(object sender, ContextMenuEventArgs e)
    {
      if (!(sender is FrameworkElement owner) || owner.ContextMenu == null)
      {
        return;
      }

      // Only FrameworkElement items are checked; All is true on an empty sequence, so a menu
      // holding only other items counts as empty.
      if (!owner.ContextMenu.HasItems ||
          owner.ContextMenu.Items.OfType<FrameworkElement>()
            .All(frameworkElement => frameworkElement.Visibility == Visibility.Collapsed))
      {
        // Marking the event handled cancels the opening.
        e.Handled = true;
      }
    }
  }
}
