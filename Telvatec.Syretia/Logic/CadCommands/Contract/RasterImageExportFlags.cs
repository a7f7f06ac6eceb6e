using System;

namespace Telvatec.Syretia.Logic.CadCommands.Contract
{
	/// <summary>
	/// What a raster image export writes; the values can be combined.
	/// </summary>
	[Flags]
	public enum RasterImageExportFlags
	{
		ActiveLayoutWithStamps = 1,
		ExportStampsWithoutDrawing = 2,
		ExportCharacteristicsTable = 4,
		ExportDrawingWithStamps = 8,
		ExportDrawingWithoutStamps = 16
	}
}
