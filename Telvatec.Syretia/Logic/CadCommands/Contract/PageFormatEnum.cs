namespace Telvatec.Syretia.Logic.CadCommands.Contract
{
	/// <summary>
	/// Paper format of an exported page.
	/// </summary>
	public enum PageFormatEnum
	{
		A0,
		A1,
		A2,
		A3,
		A4,
		A5,
		A6,
		A7,
		ANSIB,
		ANSIC,
		ANSID,
		ANSIE,
		ANSIF,
		ARCHD,
		Custom,
		Original,
		WorkingArea
	}
}
