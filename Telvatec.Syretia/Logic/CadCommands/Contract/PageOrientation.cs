namespace Telvatec.Syretia.Logic.CadCommands.Contract
{
	/// <summary>
	/// Orientation of an exported page.
	/// </summary>
	public enum PageOrientation
	{
		Portrait,
		Landscape
	}
}
