/*
 * Accepts a bound value only when it names a directory that exists, and fails with a fixed English
 * message otherwise.
 */
using System.Globalization;
using System.IO;
using System.Windows.Controls;

namespace Telvatec.Syretia.Ui.InfraConvertWpf.ValidationRules
{
    public class PathNotExistsValidationRule : ValidationRule
    {
        #region Overrides of ValidationRule

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // A null or non-string value fails here, and so does a path to a file.
            if (!Directory.Exists(value as string))
            {
                return new ValidationResult(false, "The Path does not exist.");
            }
            else
            {
                return ValidationResult.ValidResult;
            }
        }

        #endregion
    }
}
