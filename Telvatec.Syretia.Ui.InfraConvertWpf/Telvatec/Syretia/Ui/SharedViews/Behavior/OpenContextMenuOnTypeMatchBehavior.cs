/*
 * Attached bool property that, when set true on a TextBoxBase, selects all its text whenever it
 * receives keyboard focus. Setting it false removes the handler, and other element types are
 * ignored. GetSelectAllOnFocus and SetSelectAllOnFocus read and write this property.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;

namespace Telvatec.Syretia.Ui.SharedViews.Behavior;

public static class OpenContextMenuOnTypeMatchBehavior
{
	public static readonly DependencyProperty OpenContextMenuOnTypeMatchProperty = DependencyProperty.RegisterAttached(
		"OpenContextMenuOnTypeMatch", typeof(bool), typeof(OpenContextMenuOnTypeMatchBehavior),
		new UIPropertyMetadata(false, OnOpenContextMenuOnTypeMatchPropertyChanged));

	public static bool GetSelectAllOnFocus(DependencyObject obj)
	{
		return (bool)obj.GetValue(OpenContextMenuOnTypeMatchProperty);
	}

	public static void SetSelectAllOnFocus(DependencyObject obj, bool value)
	{
		obj.SetValue(OpenContextMenuOnTypeMatchProperty, value);
	}

	private static void OnOpenContextMenuOnTypeMatchPropertyChanged(DependencyObject dpo,
		DependencyPropertyChangedEventArgs args)
	{
		if (dpo is not TextBoxBase textBox) return;
		if ((bool)args.NewValue)
			textBox.PreviewGotKeyboardFocus += OnTextBoxPreviewGotKeyboardFocus;
		else
			textBox.PreviewGotKeyboardFocus -= OnTextBoxPreviewGotKeyboardFocus;
	}

	private static void OnTextBoxPreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
	{
		var txtBox = (TextBoxBase)sender;

		Action action = () => { txtBox.SelectAll(); };
		// Deferred to ContextIdle, so selecting runs after the focus change and pending input are
		// processed, rather than inside the preview focus event.
		txtBox.Dispatcher.BeginInvoke(action, DispatcherPriority.ContextIdle);
	}
}
