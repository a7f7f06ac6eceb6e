namespace Telvatec.Syretia.Logic.CadCommands.Contract
{
	/// <summary>
	/// PDF version of an exported PDF.
	/// </summary>
	public enum PdfExportVersionsEnum
	{
		PdFv15
	}
}
