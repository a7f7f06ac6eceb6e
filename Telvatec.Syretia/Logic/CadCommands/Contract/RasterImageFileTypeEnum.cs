namespace Telvatec.Syretia.Logic.CadCommands.Contract
{
	/// <summary>
	/// File type of an exported raster image.
	/// </summary>
	public enum RasterImageFileTypeEnum
	{
		INVALID,
		PNG,
		BMP,
		JPG,
		GIF,
		TIFF,
		Png = PNG
	}
}
