using System;
using System.Windows.Data;

namespace Telvatec.Syretia.Ui.InfraConvertWpf.Converter
{

	/// <summary>
	/// Converter for Alpha to Opacity (0-100)
	/// </summary>
	public class AlphaToOpacityConverter : IValueConverter
	{

		/// <summary>
		/// Convert alpha value to opacity
		/// </summary>
		/// <param name="alpha">The alpha.</param>
		/// <param name="targetType">Type of the target.</param>
		/// <param name="parameter">The parameter.</param>
		/// <param name="culture">The culture.</param>
		/// <returns></returns>
		public object Convert(object alpha, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Maps alpha 0 to 255 onto 0 to 100; for example 128 / 2.56 = 50, and 255 gives 99.6,
			// rounded to 100.
			return System.Convert.ToInt32(System.Convert.ToInt32(alpha) / 2.56);
		}

		/// <summary>
		/// Converts the opacity value to alpha.
		/// </summary>
		/// <param name="opacity">The opacitiy.</param>
		/// <param name="targetType">Type of the target.</param>
		/// <param name="parameter">The parameter.</param>
		/// <param name="culture">The culture.</param>
		/// <returns></returns>
		public object ConvertBack(object opacity, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Reverses the scale; 50 * 2.56 = 128. The round trip can shift by one, for example 1
			// becomes 0 and then 0.
			return Math.Min(255, System.Convert.ToInt32(System.Convert.ToInt32(opacity) * 2.56));
		}
	}

}
