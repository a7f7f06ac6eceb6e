/*
 * Selects all of a TextBox's text each time it gains focus. The selection is queued on the
 * dispatcher rather than made inside the focus handler.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;


namespace Telvatec.Syretia.Ui.InfraConvertWpf.Behavior
{
	public class AutoSelectAllBehavior : Behavior<TextBox>
	{
		protected override void OnAttached()
		{
			base.OnAttached();

			AssociatedObject.GotFocus += AssociatedObject_GotFocus;
		}

		private void AssociatedObject_GotFocus(object sender, RoutedEventArgs e)
		{
			// Queuing runs SelectAll after the current focus event has finished processing, not in
			// the middle of it.
			Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
			{              
				// The null check covers a behavior that is detached before the queued action runs.
				AssociatedObject?.SelectAll();
			}));
		}

		protected override void OnDetaching()
		{
			base.OnDetaching();

			AssociatedObject.GotFocus -= AssociatedObject_GotFocus;
		}
	}
}
