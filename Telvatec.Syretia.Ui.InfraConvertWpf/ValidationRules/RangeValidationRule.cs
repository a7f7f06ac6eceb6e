/*
 * Accepts a value only when it parses as an int and, if a Range is attached, falls within that
 * Range's inclusive bounds.
 */
using System.Globalization;
using System.Windows.Controls;

namespace Telvatec.Syretia.Ui.InfraConvertWpf.ValidationRules
{
    public class RangeValidationRule : ValidationRule
    {
        /// <summary>
        /// When this is null, only the parse is checked; with MinValue 1 and MaxValue 10, "10"
        /// passes and "11" fails.
        /// </summary>
        public Range Range { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            int number;
            bool isValueValid = int.TryParse(value as string, out number);
            if (isValueValid && (Range != null))
            {
                isValueValid &= (number >= Range.MinValue) && (number <= Range.MaxValue);
            }

            return new ValidationResult(isValueValid, "");
        }
    }
}
