/*
 * Picks a foreground brush for a bound log entry. Types starting with Error give red, types
 * starting with Warn give goldenrod, and anything else, including a value that is not a LogEntry,
 * gives null.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;
using Telvatec.Syretia.Ui.ViewModels;

namespace Telvatec.Syretia.Ui.InfraConvertWpf.Converter
{
    public class LogToColorConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            LogEntry logEntry = value as LogEntry;

            if (logEntry == null)
                return null;

            // The prefix test ignores case, so "error" and "ErrorDetail" both turn red.
            if (logEntry.Type.StartsWith("Error", StringComparison.OrdinalIgnoreCase))
                return new SolidColorBrush(Colors.Red);

            if (logEntry.Type.StartsWith("Warn", StringComparison.OrdinalIgnoreCase))
                return new SolidColorBrush(Colors.Goldenrod);

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new Exception("Not implemented");
        }
    }
}
