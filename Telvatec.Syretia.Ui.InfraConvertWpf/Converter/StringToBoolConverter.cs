using System;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Automation;
using Telvatec.Syretia.CrossCutting.Common;

namespace Telvatec.Syretia.Ui.InfraConvertWpf.Converter
{
	/// <summary>
	/// Converter for strings to bools
	/// </summary>
	public class StringToBoolConverter : IValueConverter
	{
		/// <summary>
		/// Converts a string to a bool
		/// </summary>
		/// <param name="value">The value.</param>
		/// <param name="targetType">Type of the target.</param>
		/// <param name="parameter">The parameter.</param>
		/// <param name="culture">The culture.</param>
		/// <returns></returns>
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			string stringValue = value as string;
			if (stringValue == null) return false;
			string controlParam = parameter as string;
			// With a parameter the string must equal it exactly and case-sensitively; without one,
			// any non-empty string counts as true.
			return controlParam != null ? stringValue.Equals(controlParam) : !stringValue.IsNullOrEmpty();
		}

		/// <summary>
		/// Converts the bool back to a string.
		/// </summary>
		/// <param name="value">The bool.</param>
		/// <param name="targetType">Type of the target.</param>
		/// <param name="parameter">The parameter.</param>
		/// <param name="culture">The culture.</param>
		/// <returns></returns>
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			bool? boolValue;

			if (value is bool)
				boolValue = (bool)value;
			else
				return null;

			// Unchecking writes an empty string rather than null, so the source never receives
			// null from a bool.
			if (boolValue == false)
				return "";

			// Checking writes the parameter itself, which may be null or a non-string.
			return parameter;
		}
	}
}
