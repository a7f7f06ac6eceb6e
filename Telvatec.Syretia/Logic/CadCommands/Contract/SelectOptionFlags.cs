using System;

namespace Telvatec.Syretia.Logic.CadCommands.Contract
{
	/// <summary>
	/// Options of a selection command; they can be combined.
	/// </summary>
	[Flags]
	public enum SelectOptionFlags
	{
		CLEAR_BEFORE_ADD = 1,
		PreSelect = 2,
		ShowSelected = 4,
		ShowStampProperties = 8,
		ByNameAndType = 16,
		AllowPickAllObjectsInSelectionSet = 32,
		Single = 64,
		Add = 128,
		Remove = 256,
		SelectAll = 512,
		DisableDragging = 1024,
		TryHighlight = 2048,
		ClearHighlighted = 4096,
		ClearOldSelection = 8192,
		AppendToSelection = 16384,
		Finalize = 32768,
		Restore = 65536
	}
}
