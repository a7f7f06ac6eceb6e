/*
 * Carries a tool's cursor request: either a New state with a cursor to show, or a Reset state
 * whose cursor is null unless given.
 */
using System;
using System.Windows.Input;

namespace Telvatec.Syretia.Ui.ViewModels.ToolManager.DataClasses
{
	public class CursorChangedEventArgs : EventArgs
	{
		public Cursor NewCursor { get; }
		public State CursorState { get; }

		public CursorChangedEventArgs(Cursor newCursor) : this(State.New, newCursor)
		{
		}

		public CursorChangedEventArgs(State cursorState, Cursor cursor = null)
		{
			CursorState = cursorState;
			NewCursor = cursor;
		}

		public enum State
		{
			New,
			Reset
		}
	}
}
