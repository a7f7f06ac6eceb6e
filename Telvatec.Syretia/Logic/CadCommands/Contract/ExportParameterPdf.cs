using System.Windows.Media;
using Telvatec.Syretia.CrossCutting.DataClasses;

namespace Telvatec.Syretia.Logic.CadCommands.Contract
{
	/// <summary>
	/// PDF export settings. The constructor fills in the defaults, and many bool properties are
	/// views onto bits of ExportFlags.
	/// </summary>
	public class ExportParameterPdf
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public ExportParameterPdf()
		{
			// Defaults for the whole PDF export.
			OnlyActiveLayout = true;
			UseMonoPlotStyle = false;
			PageFormat = PageFormatEnum.A4;
			PageOrientation = PageOrientation.Portrait;
			FilePath = string.Empty;
			Version = PdfExportVersionsEnum.PdFv15;
			// ExportFlags must be assigned before the bool wrappers below. Each wrapper sets or
			// clears its bit in ExportFlags, so assigning ExportFlags later would discard those
			// defaults.
			ExportFlags = PdfExportFlags.Default;
			SearchableTextType = PdfSearchableTextTypeFlags.NoSearch;
			UseViewExtents = false;
			Layouts = null;
			PageParameters = null;
			// Palette stays null by default, so the color policy decides the colors unless a
			// palette is supplied.
			ColorPolicy = ColorFilterEnum.PdfPalette;
			BackgroundColor = Colors.White;
			Palette = null;
			// Geometry is rendered at 2400 dpi, hatches at 600, and images at 400.
			GeometryDpi = 2400;
			HatchDpi = 600;
			ColorImagesDpi = 400;
			BlackWhiteImagesDpi = 400;
			ImageCropping = true;
			Title = string.Empty;
			Author = string.Empty;
			Subject = string.Empty;
			Keywords = string.Empty;
			Creator = string.Empty;
			Producer = string.Empty;
			SolidHatchesExportType = PdfExportHatchesTypeEnum.PdfPaths;
			OtherHatchesExportType = PdfExportHatchesTypeEnum.PdfPaths;
			GradientHatchesExportType = PdfExportHatchesTypeEnum.PdfPaths;
			DctCompression = false;
			// The quality value 50 applies only when DctCompression is turned on.
			DctQuality = 50;
			PrcSupport = PrcSupportEnum.Disabled;
			PrcCompressionLevel = PrcCompressionLevelEnum.A3DLooseCompression;
			PdfAFormat = PdfAFormatEnum.PdfANone;
			EmbededTtf = true;
			TtfTextAsGeometry = false;
			ShxTextAsGeometry = true;
			SimpleGeomOptimization = true;
			EnableLayers = true;
			IncludeOffLayers = true;
			EmbededOptimizedTtf = true;
			UseHlr = false;
			FlateCompression = true;
			AsciiHexEncoding = true;
			ExportHyperlinks = false;
			ZoomToExtentsMode = true;
			Linearized = false;
			MergeLines = false;
		}


		/// <summary>
		/// true for single layout export, false for VP combining
		/// </summary>
		public bool OnlyActiveLayout { get; set; }


		/// <summary>
		/// Rasterization of entities according to logical pen stamp
		/// </summary>
		public bool UseMonoPlotStyle { get; set; }


		/// <summary>
		/// Paper format (standart)
		/// </summary>
		public PageFormatEnum PageFormat { get; set; }


		/// <summary>
		/// Print orientation.
		/// </summary>
		public PageOrientation PageOrientation { get; set; }

		/// <summary>
		/// Embeds fonts with TTF type.
		/// </summary>
		public bool EmbededTtf
		{
			// Reads one bit of ExportFlags. No state is stored apart from the flags.
			get => ExportFlags.HasFlag(PdfExportFlags.EmbededTtf);
			set
			{
				// True ORs the bit into ExportFlags and false masks it out. The other bits are
				// left unchanged.
				if (value)
				{
					ExportFlags |= PdfExportFlags.EmbededTtf;
				}
				else
				{
					ExportFlags &= ~PdfExportFlags.EmbededTtf;
				}
			
			}
		}


		#region Wrappers for reading and toggling single PdfExportFlags

		

		/// <summary>
		/// Какое-то взаимно исключающее обобщение выбора методов
		/// расчета внешней формы и видимости элементов.
		/// </summary>
		public bool TtfTextAsGeometry
		{
			// Same pattern as EmbededTtf: the value is kept only as a bit in ExportFlags.
			get => ExportFlags.HasFlag(PdfExportFlags.TtfTextAsGeometry);
			set
			{
				if (value)
				{
					ExportFlags |= PdfExportFlags.TtfTextAsGeometry;
				}
				else
				{
					ExportFlags &= ~PdfExportFlags.TtfTextAsGeometry;
				}

			}
	}


		/// <summary>
		/// Какое-то взаимно исключающее обобщение выбора методов
		/// расчета внешней формы и видимости элементов.
		/// </summary>
		public bool ShxTextAsGeometry
		{
			// The value is kept only as a bit in ExportFlags.
			get => ExportFlags.HasFlag(PdfExportFlags.ShxTextAsGeometry);
			set
			{
				if (value)
				{
					ExportFlags |= PdfExportFlags.ShxTextAsGeometry;
				}
				else
				{
					ExportFlags &= ~PdfExportFlags.ShxTextAsGeometry;
				}

			}
		}


		/// <summary>
		/// Отпимации простых статичных элементов чертёжа.
		/// В некотором смысле может быть обобщением свойств
		/// ShxTextAsGeometry и TtfTextAsGeometry в части
		/// "Использовать более компактное и качественное
		/// описание для линий и заливок."
		/// </summary>
		public bool SimpleGeomOptimization
		{
			// The value is kept only as a bit in ExportFlags.
			get => ExportFlags.HasFlag(PdfExportFlags.SimpleGeomOptimization);
			set
			{
				if (value)
				{
					ExportFlags |= PdfExportFlags.SimpleGeomOptimization;
				}
				else
				{
					ExportFlags &= ~PdfExportFlags.SimpleGeomOptimization;
				}

			}
		}

		/// <summary>
		/// Export of layers.
		/// </summary>
		public bool EnableLayers
		{
			// The value is kept only as a bit in ExportFlags.
			get => ExportFlags.HasFlag(PdfExportFlags.EnableLayers);
			set
			{
				if (value)
				{
					ExportFlags |= PdfExportFlags.EnableLayers;
				}
				else
				{
					ExportFlags &= ~PdfExportFlags.EnableLayers;
				}

			}
		}

		/// <summary>
		/// Экспорт неактивных слоёв
		/// INCLUDE_OFF_LAYERS
		/// </summary>
		public bool IncludeOffLayers
		{
			// The value is kept only as a bit in ExportFlags.
			get => ExportFlags.HasFlag(PdfExportFlags.IncludeOffLayers);
			set
			{
				if (value)
				{
					ExportFlags |= PdfExportFlags.IncludeOffLayers;
				}
				else
				{
					ExportFlags &= ~PdfExportFlags.IncludeOffLayers;
				}

			}
		}


		/// <summary>
		/// Embeds optimized fonts with TTF type.
		/// </summary>
		public bool EmbededOptimizedTtf
		{
			// The value is kept only as a bit in ExportFlags.
			get => ExportFlags.HasFlag(PdfExportFlags.EmbededOptimizedTtf);
			set
			{
				if (value)
				{
					ExportFlags |= PdfExportFlags.EmbededOptimizedTtf;
				}
				else
				{
					ExportFlags &= ~PdfExportFlags.EmbededOptimizedTtf;
				}

			}
		}

		/// <summary>
		/// Bit wrapper over PdfExportFlags.UseHlr.
		/// </summary>
		public bool UseHlr
		{
			get => ExportFlags.HasFlag(PdfExportFlags.UseHlr);
			set
			{
				if (value)
				{
					ExportFlags |= PdfExportFlags.UseHlr;
				}
				else
				{
					ExportFlags &= ~PdfExportFlags.UseHlr;
				}

			}
		}


		/// <summary>
		/// Apply Flate compression.
		/// </summary>
		public bool FlateCompression
		{
			// The value is kept only as a bit in ExportFlags.
			get => ExportFlags.HasFlag(PdfExportFlags.FlateCompression);
			set
			{
				if (value)
				{
					ExportFlags |= PdfExportFlags.FlateCompression;
				}
				else
				{
					ExportFlags &= ~PdfExportFlags.FlateCompression;
				}

			}
		}


		/// <summary>
		/// Perform intermediary encoding of ASCII.
		/// </summary>
		public bool AsciiHexEncoding
		{
			// The value is kept only as a bit in ExportFlags.
			get => ExportFlags.HasFlag(PdfExportFlags.AsciiHexEncoding);
			set
			{
				if (value)
				{
					ExportFlags |= PdfExportFlags.AsciiHexEncoding;
				}
				else
				{
					ExportFlags &= ~PdfExportFlags.AsciiHexEncoding;
				}

			}
		}

		/// <summary>
		/// Bit wrapper over PdfExportFlags.ExportHyperlinks.
		/// </summary>
		public bool ExportHyperlinks
		{
			get => ExportFlags.HasFlag(PdfExportFlags.ExportHyperlinks);
			set
			{
				if (value)
				{
					ExportFlags |= PdfExportFlags.ExportHyperlinks;
				}
				else
				{
					ExportFlags &= ~PdfExportFlags.ExportHyperlinks;
				}

			}
		}

		/// <summary>
		/// Bit wrapper over PdfExportFlags.ZoomToExtentsMode.
		/// </summary>
		public bool ZoomToExtentsMode
		{
			get => ExportFlags.HasFlag(PdfExportFlags.ZoomToExtentsMode);
			set
			{
				if (value)
				{
					ExportFlags |= PdfExportFlags.ZoomToExtentsMode;
				}
				else
				{
					ExportFlags &= ~PdfExportFlags.ZoomToExtentsMode;
				}

			}
		}


		/// <summary>
		/// Bit wrapper over PdfExportFlags.Linearized.
		/// </summary>
		public bool Linearized
		{
			get => ExportFlags.HasFlag(PdfExportFlags.Linearized);
			set
			{
				if (value)
				{
					ExportFlags |= PdfExportFlags.Linearized;
				}
				else
				{
					ExportFlags &= ~PdfExportFlags.Linearized;
				}

			}
		}

		public bool MergeLines
		{
			get => ExportFlags.HasFlag(PdfExportFlags.MergeLines);
			set
			{
				if (value)
				{
					ExportFlags |= PdfExportFlags.MergeLines;
				}
				else
				{
					ExportFlags &= ~PdfExportFlags.MergeLines;
				}

			}
		}

		#endregion

		/// <summary>
		/// File name.
		/// </summary>
		public string FilePath { get; set; }

		/// <summary>
		/// Version of the PDF document.
		/// </summary>
		public PdfExportVersionsEnum Version { set; get; }
		/// <summary>
		/// Specifies whereather a certain functionality (operator/sub command)
		/// has to be applied or ommited.
		/// </summary>
		public PdfExportFlags ExportFlags { set; get; }


		/// <summary>
		/// Форма представления в PDF текстовой информации
		/// о графических примитивах.
		/// </summary>
		public PdfSearchableTextTypeFlags SearchableTextType { set; get; }

		/// <summary>
		/// Export in the type of visible (isCustomViewExtents = true)
		/// or layout (false).
		/// </summary>
		public bool UseViewExtents { set; get; }


		/// <summary>
		/// Handle layout for export.
		/// </summary>
		public string[] Layouts { set; get; }

		/// <summary>
		/// Per-page paper size and margins. This is null by default.
		/// </summary>
		public PageParameter[] PageParameters { get; set; }


		/// <summary>
		/// Определение стратегии работы с цветами при создании документа:
		/// использование палитры документа, цветного бумаги, пользовательской
		/// палитры, интенсификация близких цветов.
		/// </summary>
		public ColorFilterEnum ColorPolicy { get; set; }


		/// <summary>
		/// Штриховка по формату А не использованна, область применения
		/// Solid hatch color то же.
		/// </summary>
		public Color BackgroundColor { get; set; }


		/// <summary>
		/// Регенерация палитры
		/// </summary>
		public Color[] Palette { get; set; }


		/// <summary>
		/// Разрешение (dpi) примитивов в wireframe и растровых рендерингах.
		/// </summary>
		public int GeometryDpi { get; set; }


		/// <summary>
		/// Разрешение (dpi) сложный геометрии - во всех видах рендерингов.
		/// </summary>
		public int HatchDpi { get; set; }


		/// <summary>
		/// Разрешение (dpi) для цветной растровой графики.
		/// </summary>
		public int ColorImagesDpi { get; set; }


		/// <summary>
		/// Разрешение (dpi) для ч/б (серой даже) растровой графики.
		/// </summary>
		public int BlackWhiteImagesDpi { get; set; }


		/// <summary>
		/// Определяет, какую площадь при вычислении внешней формы
		/// обтирают растровые графические элементы (области видимости).
		/// </summary>
		public bool ImageCropping { get; set; }


		/// <summary>
		/// Title in general PDF document properties sheet.
		/// </summary>
		public string Title { set; get; }


		/// <summary>
		/// Author in general PDF document properties sheet.
		/// </summary>
		public string Author { set; get; }


		/// <summary>
		/// Subject in general PDF document properties sheet.
		/// </summary>
		public string Subject { set; get; }


		/// <summary>
		/// Keywords in general PDF document properties sheet.
		/// </summary>
		public string Keywords { set; get; }


		/// <summary>
		/// Creator PDF in general PDF document properties sheet.
		/// </summary>
		public string Creator { set; get; }


		/// <summary>
		/// Producer in general PDF document properties sheet.
		/// </summary>
		public string Producer { set; get; }


		/// <summary>
		/// Тип описания штриховки для сплошной заливки
		/// </summary>
		public PdfExportHatchesTypeEnum SolidHatchesExportType { set; get; }


		/// <summary>
		/// Тип описания штриховки для "прочих" штриховок
		/// </summary>
		public PdfExportHatchesTypeEnum OtherHatchesExportType { set; get; }


		/// <summary>
		/// Тип описания штриховки для градиентной закраски
		/// </summary>
		public PdfExportHatchesTypeEnum GradientHatchesExportType { set; get; }


		/// <summary>
		/// Option Use DCT compression for images (The compression type for images).
		/// </summary>
		public bool DctCompression { set; get; }


		/// <summary>
		/// Качество сжатия растровой графики (I guess: The compression type for images).
		/// </summary>
		public int DctQuality { set; get; }


		/// <summary>
		/// PRC support is disabled by default. PrcCompressionLevel is still given a value in the
		/// constructor.
		/// </summary>
		public PrcSupportEnum PrcSupport { set; get; }


		/// <summary>
		/// Степень сжатия 3D-моделей (I guess the same).
		/// </summary>
		public PrcCompressionLevelEnum PrcCompressionLevel { set; get; }
		/// <summary>
		/// PDF/A output is off by default (PdfANone).
		/// </summary>
		public PdfAFormatEnum PdfAFormat { set; get; }
		/// <summary>
		/// This is not set in the constructor, so it defaults to false.
		/// </summary>
		public bool DemoExport { get; set; }
	}
}
