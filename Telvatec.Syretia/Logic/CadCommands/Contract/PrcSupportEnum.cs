namespace Telvatec.Syretia.Logic.CadCommands.Contract
{
	/// <summary>
	/// Whether PRC data is written to an exported PDF.
	/// </summary>
	public enum PrcSupportEnum
	{
		Disabled
	}
}
