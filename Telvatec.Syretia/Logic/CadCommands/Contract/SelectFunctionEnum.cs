namespace Telvatec.Syretia.Logic.CadCommands.Contract
{
	/// <summary>
	/// How a selection command picks its objects.
	/// </summary>
	public enum SelectFunctionEnum
	{
		ALL_HANDLES,
		PreFiltered,
		SquareAll,
		Set,
		MouseClick,
		MouseClickDragToEnd,
		MouseClickDragWindow
	}
}
