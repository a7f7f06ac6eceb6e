namespace Telvatec.Syretia.Logic.CadCommands.Contract
{
	/// <summary>
	/// PDF/A conformance of an exported PDF.
	/// </summary>
	public enum PdfAFormatEnum
	{
		PdfANone
	}
}
