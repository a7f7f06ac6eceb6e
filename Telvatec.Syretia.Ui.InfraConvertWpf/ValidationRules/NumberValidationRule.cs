/*
 * Accepts a bound value only when it parses as an int, and always returns a localized message that
 * each rule instance looks up once when it is created.
 */
using WPFLocalizeExtension.Extensions;

namespace Telvatec.Syretia.Ui.InfraConvertWpf.ValidationRules
{
    using System.Globalization;
    using System.Windows.Controls;

    public class NumberValidationRule : ValidationRule
    {
        private static string keyPath = "Telvatec.Syretia.CrossCutting.Resources:UIResources:TextboxInputeNumeric";
        private string _msg = LocExtension.GetLocalizedValue<string>(keyPath);

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            int number;
            // A null or non-string value fails, and the cultureInfo argument is not used for
            // parsing.
            bool result = int.TryParse(value as string, out number);
            return new ValidationResult(result, _msg);
        }
    }
}
