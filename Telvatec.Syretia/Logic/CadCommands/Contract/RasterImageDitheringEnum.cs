namespace Telvatec.Syretia.Logic.CadCommands.Contract
{
	/// <summary>
	/// Dithering of an exported raster image.
	/// </summary>
	public enum RasterImageDitheringEnum
	{
		None
	}
}
