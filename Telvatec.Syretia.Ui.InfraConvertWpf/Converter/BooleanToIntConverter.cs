using System;
using System.Windows.Data;

namespace Telvatec.Syretia.Ui.InfraConvertWpf.Converter
{

	/// <summary>
	/// Converter for bool to ints
	/// </summary>
	public class BooleanToIntConverter : IValueConverter
	{

		/// <summary>
		/// Converts an int to a bool by comparing it with the parameter.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <param name="targetType">Type of the target.</param>
		/// <param name="parameter">The parameter.</param>
		/// <param name="culture">The culture.</param>
		/// <returns></returns>
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Compares text forms, so an int 2 matches a parameter "2"; a null value yields null,
			// a null parameter yields false.
			return value != null ? value.ToString().Equals(parameter != null ? parameter.ToString() : null) : (bool?)null;
		}


		/// <summary>
		/// Converts the bool back to an int.
		/// </summary>
		/// <param name="value">The val.</param>
		/// <param name="targetType">Type of the target.</param>
		/// <param name="parameter">The parameter.</param>
		/// <param name="culture">The culture.</param>
		/// <returns></returns>
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Only a checked state writes back; the parameter is returned as given, usually a
			// string, not an int.
			if (value is bool && (bool)value)
				return parameter;
			
			// Unchecking writes nothing; the option checked instead writes its own value.
			return Binding.DoNothing;
		}
	}
}
