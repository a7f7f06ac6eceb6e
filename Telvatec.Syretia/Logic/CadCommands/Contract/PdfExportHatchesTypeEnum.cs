namespace Telvatec.Syretia.Logic.CadCommands.Contract
{
	/// <summary>
	/// How hatches are written to a PDF.
	/// </summary>
	public enum PdfExportHatchesTypeEnum
	{
		PdfPaths
	}
}
