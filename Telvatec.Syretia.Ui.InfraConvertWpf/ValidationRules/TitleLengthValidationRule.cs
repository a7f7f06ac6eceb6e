using System.Globalization;
using System.Windows.Controls;

namespace Telvatec.Syretia.Ui.InfraConvertWpf.ValidationRules
{
	/// <summary>
	/// Checks for a corret title length
	/// </summary>
	public class TitleLengthValidationRule : ValidationRule
	{
		public string ErrorMessage { get; set; }

		public int MaxLength { get; set; }

		public override ValidationResult Validate(object value, CultureInfo cultureInfo)
		{
			// Values that are not strings, or null, always pass.
			bool error = false;

			// This try catch is an ugly code from WPF, probably because binding doesn't work properly.
			// If someone should accidentally remove it, it will cause very strange exceptions.
			try
			{
				var title = value as string;
				if (title != null)
				{
					// The length counts UTF-16 chars. With MaxLength left at 0, any non-empty
					// title fails.
					error = (title.Length > this.MaxLength);
				}
			}
			catch
			{ }

			if (!error)
			{
				return ValidationResult.ValidResult;
			}
			else
			{
				return new ValidationResult(false, this.ErrorMessage);
			}
		}
	}
}
