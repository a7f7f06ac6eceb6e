using System;

namespace Telvatec.Syretia.Logic.CadCommands.Contract
{
	/// <summary>
	/// Options of a PDF export; they can be combined.
	/// </summary>
	[Flags]
	public enum PdfExportFlags
	{
		Default = 0,
		EmbededTtf = 1,
		TtfTextAsGeometry = 2,
		ShxTextAsGeometry = 4,
		SimpleGeomOptimization = 8,
		EnableLayers = 16,
		IncludeOffLayers = 32,
		EmbededOptimizedTtf = 64,
		UseHlr = 128,
		FlateCompression = 256,
		AsciiHexEncoding = 512,
		ExportHyperlinks = 1024,
		ZoomToExtentsMode = 2048,
		Linearized = 4096,
		MergeLines = 8192
	}
}
