using System;
using System.Windows.Data;

namespace Telvatec.Syretia.Ui.InfraConvertWpf.Converter
{
	/// <summary>
	/// Converter for strings to empty values
	/// </summary>
	public class EmptyTagConverter : IValueConverter
	{
		/// <summary>
		/// Gets or sets the string if tag is empty
		/// </summary>
		/// <value>
		/// The no tag string.
		/// </value>
		public string NoTagString { get; set; }

		/// <summary>
		/// Converts a tag value to empty string.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <param name="targetType">Type of the target.</param>
		/// <param name="parameter">The parameter.</param>
		/// <param name="culture">The culture.</param>
		/// <returns></returns>
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			string stringValue = value as string;
			// The null check is covered by IsNullOrEmpty; null, empty and non-string values all
			// show NoTagString.
			if (stringValue != null && !string.IsNullOrEmpty(stringValue))
				return stringValue;

			// NoTagString stays null unless set in XAML.
			return this.NoTagString;
		}

		/// <summary>
		/// Not used
		/// </summary>
		/// <param name="value">The string.</param>
		/// <param name="targetType">Type of the target.</param>
		/// <param name="parameter">The parameter.</param>
		/// <param name="culture">The culture.</param>
		/// <returns></returns>
		/// <exception cref="System.NotImplementedException"></exception>
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
