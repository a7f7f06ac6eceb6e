using System.Windows.Media;
using Newtonsoft.Json;

namespace Telvatec.Syretia.Logic.CadCommands.Contract
{
	/// <summary>
	/// Stamp appearance. Nullable members may be left unset.
	/// </summary>
	public class StampStyle
	{
		/// <summary>
		/// Gets or sets low-level visible properties.
		/// </summary>
		public bool? IsVisible { set; get; }


		/// <summary>
		/// Gets or sets a radius of a stamp circle in milimiters.
		/// </summary>
		public double? Radius { set; get; }


		/// <summary>
		/// Gets or sets a formatting code for a stamp circumference.
		/// </summary>
		public int? Form { set; get; }


		/// <summary>
		/// Gets or sets a position of stamp text relative to its circle.
		/// </summary>
		public int? DefaultPosition { set; get; }


		/// <summary>
		/// Gets or sets a minimum distance of reference line in milimiters.
		/// </summary>
		public double? MinDistanceForConnectionLine { set; get; }


		/// <summary>
		/// Gets or sets a distance to the stamp text in milimiters.
		/// </summary>
		public double? DistanceToText { get; set; }


		/// <summary>
		/// Gets or sets a thickness of the connection line.
		/// </summary>
		public double? ConnectionLineThickness { set; get; }


		/// <summary>
		/// Gets or sets a color of a stamp.
		/// </summary>
		public Color Color { set; get; }


		/// <summary>
		/// Gets or sets a transparency of a stamp.
		/// </summary>
		[JsonIgnore]
		public Transparency Transparency { set; get; }


		/// <summary>
		/// Gets or sets a value which indicates filled status of a stamp circle.
		/// True, if circle needs to be filled.
		/// </summary>
		public bool? FillStamp { get; set; }



		/// <summary>
		/// Gets or sets a prefix for a stamp text.
		/// </summary>
		public string Prefix { set; get; }


		/// <summary>
		/// Gets or sets a suffix for a stamp text.
		/// </summary>
		public string Suffix { get; set; }

		/// <summary>
		/// Handle layer.
		/// </summary>
		public string LayerHandle { get; set; }


		/// <summary>
		/// Название слоя
		/// </summary>
		public string LayerName { get; set; }


		/// <summary>
		/// Handle style.
		/// </summary>
		public string TextStyleHandle { get; set; }


		/// <summary>
		/// Style name
		/// </summary>
		public string TextStyleName { get; set; }
	}
}
