using System.Windows.Media;
using Telvatec.Syretia.CrossCutting.DataClasses;

namespace Telvatec.Syretia.Logic.CadCommands.Contract
{
	/// <summary>
	/// Raster export settings. The constructor fills in the defaults.
	/// </summary>
	public class ExportParameterRasterImage
	{
		public ExportParameterRasterImage()
		{
			ExportFlags = RasterImageExportFlags.ActiveLayoutWithStamps;
			// By default files go to the user's Personal (My Documents) folder. FileName starts
			// empty.
			FilePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
			FileName = string.Empty;
			FileType = RasterImageFileTypeEnum.Png;
			// Stamp image names default to the literal template "{GUID}".
			StampFileNameTemplate = "{GUID}";
			BitPerPixel = 24;
			// Width, Height and the stamp sizes all default to 0, so no pixel size is fixed by
			// default. Dpi defaults to 300.
			Width = 0;
			Height = 0;
			StampWidth = 0;
			StampHeight = 0;
			Dpi = 300;
			PlotGeneration = false;
			MonochromeMode = true;
			BackgroundColor = Colors.White;
			JpegQuality = 80;
			TifCompression = RasterImageTifCompressionEnum.Lzw;
			RescaleAlgorithm = RasterImageRescaleEnum.Lanczos;
			// Rescaling uses Lanczos with a factor of 2.0.
			RescaleFactor = 2.0f;
			DitheringAlgorithm = RasterImageDitheringEnum.None;
			DemoExport = false;
		}
		/// <summary>
		/// Defaults to the active layout together with its stamps.
		/// </summary>
		public RasterImageExportFlags ExportFlags { set; get; }
		public string FilePath { set; get; }
		public string  FileName { set; get; }
		/// <summary>
		/// Формат изображения
		/// </summary>
		public RasterImageFileTypeEnum FileType { set; get; }
		/// <summary>
		/// Name pattern for the per-stamp image files.
		/// </summary>
		public string StampFileNameTemplate { set; get; }
		/// <summary>
		/// Битность изображения
		/// </summary>
		public uint BitPerPixel { set; get; }

		/// <summary>
		/// Ширина изображения в пикселах
		/// </summary>
		public uint Width { set; get; }

		/// <summary>
		/// Высота изображения в пикселах
		/// </summary>
		public uint Height { set; get; }

		/// <summary>
		/// Ширина изображения штампа в пикселах
		/// </summary>
		public uint StampWidth { set; get; }

		/// <summary>
		/// Высота изображения штампа в пикселах
		/// </summary>
		public uint StampHeight { set; get; }

		/// <summary>
		/// Разрешение графики
		/// </summary>
		public uint Dpi { set; get; }

		/// <summary>
		/// Генерация плоттера
		/// </summary>
		public bool PlotGeneration { set; get; }

		/// <summary>
		/// Монохромный режим
		/// </summary>
		public bool MonochromeMode { set; get; }

		/// <summary>
		/// Цвет фона
		/// </summary>
		public Color BackgroundColor { set; get; }

		/// <summary>
		/// Качество сжатия изображения
		/// </summary>
		public uint JpegQuality { set; get; }

		/// <summary>
		/// Алгоритм сжатия TIFF
		/// </summary>
		public RasterImageTifCompressionEnum TifCompression { set; get; }

		/// <summary>
		/// Алгоритм интерполяции
		/// </summary>
		public RasterImageRescaleEnum RescaleAlgorithm { set; get; }

		/// <summary>
		/// Дитеринг
		/// </summary>
		public RasterImageDitheringEnum DitheringAlgorithm { set; get; }

		/// <summary>
		/// Коэффициент масштабирования
		/// </summary>
		public double RescaleFactor { set; get; }

		/// <summary>
		/// Defaults to false.
		/// </summary>
		public bool DemoExport { get; set; }
		/// <summary>
		/// This is not set in the constructor, so it holds the enum's zero value.
		/// </summary>
		public RasterExportMode Mode { get; set; }
	}
}
