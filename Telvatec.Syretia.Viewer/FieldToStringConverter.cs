/*
 * Converts a Coordinate to compact text for WPF bindings and back, where the first character is
 * the column and the rest is the row.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Telvatec.Syretia.CrossCutting.DataClasses;

namespace Telvatec.Syretia.Viewer
{
	internal class FieldToStringConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (targetType == typeof (string))
			{
				var coordinate = value as Coordinate;
				if (coordinate != null)
				{
					// Joins the two strings, so Column "B" and Row "12" give "B12".
					return coordinate?.Column + coordinate?.Row;
				}
			}
			return "";
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (targetType == typeof (Coordinate))
			{
				var text = value as string;
				// At least two characters keeps Row non-empty; "B12" splits into "B" and "12".
				if (text != null && text.Length >= 2)
				{
					return new Coordinate
					{
						Column = text.Substring(0, 1),
						Row = text.Substring(1)
					};
				}
			}
			return null;
		}
	}
}
