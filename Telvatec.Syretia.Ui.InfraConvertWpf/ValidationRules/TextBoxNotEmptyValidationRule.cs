/*
 * Rejects a bound value that is null, not a string, empty or only whitespace, and returns a
 * localized message that each rule instance looks up once when it is created.
 */
using WPFLocalizeExtension.Extensions;

namespace Telvatec.Syretia.Ui.InfraConvertWpf.ValidationRules
{
    using System;
    using System.Globalization;
    using System.Windows.Controls;

	/// <summary>
	/// ValidationRule 
	/// </summary>
    public class TextBoxNotEmptyValidationRule : ValidationRule
    {
        private const string KeyPath = "Telvatec.Syretia.CrossCutting.Resources:UIResources:TextboxInputEmpty";
	    private readonly string _msg = LocExtension.GetLocalizedValue<string>(KeyPath);

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var text = value as String;
            // A value made only of spaces or tabs fails here too, so the value needs at least one
            // visible character to pass.
            if (String.IsNullOrWhiteSpace(text))
            {
                return new ValidationResult(false, _msg);
            }
            else if (text.Length <= 0)
            {
                return new ValidationResult(false, _msg);
            }

            return ValidationResult.ValidResult;
        }
    }
}
