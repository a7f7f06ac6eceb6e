/*
 * Accepts a title pattern only when it contains at least one brace token from a fixed set, and
 * returns a localized message otherwise.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;
using WPFLocalizeExtension.Extensions;
namespace Telvatec.Syretia.Ui.InfraConvertWpf.ValidationRules
{
	public class TitlePatternValidationRule : ValidationRule
	{
		private const string KeyPath = "Telvatec.Syretia.CrossCutting.Resources:SettingsMenu:validationTitlePattern";
		private readonly string _msg = LocExtension.GetLocalizedValue<string>(KeyPath);
		public override ValidationResult Validate(object value, CultureInfo cultureInfo)
		{
			var required = new[] { "{CL}", "{CLSY}", "{N}", "{NFIX}", "{UT}", "{LT}", "{F}", "{M}", "{C}", "{CON}", "{TXT}" };
			// This cast throws for a bound value that is not a string; null is handled below.
			var str = (string)value;

			// Contains is ordinal and case-sensitive, so "{cl}" fails; any one token is enough.
			if (str == null || !required.Any(str.Contains))
			{
				// Required token not present
				return new ValidationResult(false, _msg);
			}
			else
			{
				return new ValidationResult(true, null);
			}
		}
	}
}
