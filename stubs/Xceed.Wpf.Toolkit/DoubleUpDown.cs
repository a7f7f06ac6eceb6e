// Stand-in for Xceed.Wpf.Toolkit (not served by any registry): DoubleUpDown, a numeric up-down box.
// No view shows one; the program's subclass overrides how text becomes a value and how a step moves it.
using System.Globalization;
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit
{
    public class DoubleUpDown : ContentControl
    {
        /// <summary>
        /// Empty text gives null; text that is no number in the current culture throws.
        /// </summary>
        protected virtual double? ConvertTextToValue(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }

            return double.Parse(text, NumberStyles.Any, CultureInfo.CurrentCulture);
        }

        protected virtual double IncrementValue(double value, double increment)
        {
            return value + increment;
        }

        protected virtual double DecrementValue(double value, double increment)
        {
            return value - increment;
        }
    }
}
