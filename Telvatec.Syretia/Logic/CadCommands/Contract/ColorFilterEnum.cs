namespace Telvatec.Syretia.Logic.CadCommands.Contract
{
	/// <summary>
	/// Colours of an exported PDF.
	/// </summary>
	public enum ColorFilterEnum
	{
		PdfPalette,
		All
	}
}
