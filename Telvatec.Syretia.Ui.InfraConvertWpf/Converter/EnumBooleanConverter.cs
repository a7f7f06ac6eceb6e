using System;
using System.Windows.Data;

namespace Telvatec.Syretia.Ui.InfraConvertWpf.Converter
{
	/// <summary>
	/// Converter for enums
	/// </summary>
	public class EnumBooleanConverter : IValueConverter
	{
		/// <summary>
		/// Convert enum to bool
		/// </summary>
		/// <param name="value">The value.</param>
		/// <param name="targetType">Type of the target.</param>
		/// <param name="parameter">The parameter.</param>
		/// <param name="culture">The culture.</param>
		/// <returns></returns>
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Returns true when the enum value's name equals the parameter, for radio-button style
			// bindings.
			string parameterString = parameter as string;
			if (parameterString == null)
				return System.Windows.Data.Binding.DoNothing;

			// Undefined values, such as combined flags or casts from out-of-range ints, leave the
			// target unchanged.
			if (value != null && !Enum.IsDefined(value.GetType(), value))
				return System.Windows.Data.Binding.DoNothing;

			if (value == null)
				return System.Windows.Data.Binding.DoNothing;

			// Enum.Parse throws when the parameter names no member of the value's enum.
			return Enum.Parse(value.GetType(), parameterString).Equals(value);
		}

		/// <summary>
		/// Converts the bool back to an enum value.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <param name="targetType">Type of the target.</param>
		/// <param name="parameter">The parameter.</param>
		/// <param name="culture">The culture.</param>
		/// <returns></returns>
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			string parameterString = parameter as string;
			if (parameterString == null)
				return System.Windows.Data.Binding.DoNothing;

			// Unchecking resets to the enum's first declared value rather than ignoring the
			// change.
			if (value != null && value.Equals(false))
				return Enum.GetValues(targetType).GetValue(0);

			// A null value or true is treated as checked and parses the parameter into the target
			// enum.
			return Enum.Parse(targetType, parameterString);
		}
	}
}
