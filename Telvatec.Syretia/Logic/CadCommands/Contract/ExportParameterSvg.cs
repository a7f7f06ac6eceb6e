using System.Windows.Media;

namespace Telvatec.Syretia.Logic.CadCommands.Contract
{
	/// <summary>
	/// SVG export settings. The default canvas is 1024 by 768, monochrome, on a white background.
	/// </summary>
	public class ExportParameterSvg
	{
		public ExportParameterSvg()
		{
			ExportFlags = SvgExportFlags.ActiveLayoutWithStamps;
			// By default output goes to the user's Personal folder.
			FilePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
			FileName = string.Empty;
			Width = 1024;
			Height = 768;
			PlotGeneration = false;
			MonochromeMode = true;
			BackgroundColor = Colors.White;
		}
		public SvgExportFlags ExportFlags { set; get; }
		public string FilePath { set; get; }
		public string FileName { set; get; }
		/// <summary>
		/// Ширина изображения в пикселях.
		/// </summary>
		public uint Width { set; get; }

		/// <summary>
		/// Высота изображения в пикселях
		/// </summary>
		public uint Height { set; get; }

		/// <summary>
		/// Использовать интерполяцию плоттера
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
		/// This is not set in the constructor, so it defaults to false.
		/// </summary>
		public bool DemoExport { get; set; }
	}
}
