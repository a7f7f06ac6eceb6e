namespace Telvatec.Syretia.Logic.CadCommands.Contract
{
	/// <summary>
	/// Compression of an exported TIFF image.
	/// </summary>
	public enum RasterImageTifCompressionEnum
	{
		Lzw
	}
}
