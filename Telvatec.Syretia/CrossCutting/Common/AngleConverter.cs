using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Telvatec.Syretia.CrossCutting.Common
{
    /// <summary>
    /// Reads values written in degrees, minutes and seconds (e.g. 119°45'30") and converts them to
    /// decimal degrees. Plain numbers are read too, with '.' or ',' as decimal separator.
    /// </summary>
    public static class AngleConverter
    {
        /// <summary>
        /// The angle parts a value is written with; Unknown when it has none.
        /// </summary>
        public enum AngleUnit
        {
            Unknown,
            Degree,
            Minute,
            Second,
            DegreeMinute,
            DegreeSecond,
            MinuteSecond,
            DegreeMinuteSecond
        }

        private const string Number = @"\d+(?:[.,]\d*)?|[.,]\d+";

        private static readonly Regex AngleRegex = new Regex(
            @"^\s*(?<sign>[+-]?)\s*(?:(?<deg>" + Number + @")\s*°)?\s*(?:(?<min>" + Number + @")\s*['′’])?\s*(?:(?<sec>" + Number + @")\s*(?:""|″|''|”))?\s*$",
            RegexOptions.Compiled);

        /// <summary>
        /// True for an empty value and for every value that can be read as a number or an angle.
        /// </summary>
        public static bool CanConvertFromAngle(string value)
        {
            return string.IsNullOrWhiteSpace(value) || ConvertToDecimal(value) != null;
        }

        /// <summary>
        /// The value in decimal degrees, or the plain number; null if it is neither.
        /// </summary>
        public static decimal? ConvertToDecimal(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return null;
            }

            var match = AngleRegex.Match(value);
            if (match.Success && GetAngleUnit(match) != AngleUnit.Unknown)
            {
                var result = ParseNumber(match.Groups["deg"].Value)
                             + (ParseNumber(match.Groups["min"].Value) / 60m)
                             + (ParseNumber(match.Groups["sec"].Value) / 3600m);
                return match.Groups["sign"].Value == "-" ? -result : result;
            }

            return decimal.TryParse(value.Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var number)
                ? number
                : (decimal?)null;
        }

        /// <summary>
        /// A plain number gets the degree sign; an angle, an empty value or any other text stays
        /// as it is.
        /// </summary>
        public static string EnsureAngle(string value)
        {
            if (string.IsNullOrWhiteSpace(value) || IsAngle(value))
            {
                return value;
            }

            return ConvertToDecimal(value) != null ? value.Trim() + "°" : value;
        }

        /// <summary>
        /// The value as a decimal number text with '.' as separator. Angles are converted to
        /// decimal degrees and rounded to the given significant digits, or to significantDigitsOne
        /// when the first significant digit is 1. A value that is no number is returned as it is,
        /// an empty one as an empty string.
        /// </summary>
        public static string ConvertFromAngle(string value, int significantDigitsDefault, int significantDigitsOne)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return string.Empty;
            }

            var number = ConvertToDecimal(value);
            if (number == null)
            {
                return value;
            }

            if (IsAngle(value) && number.Value != 0)
            {
                var magnitude = (int)Math.Floor(Math.Log10((double)Math.Abs(number.Value)));
                var firstDigit = (int)(Math.Abs(number.Value) / (decimal)Math.Pow(10, magnitude));
                var digits = firstDigit == 1 ? significantDigitsOne : significantDigitsDefault;
                number = Math.Round(number.Value, Math.Max(0, Math.Min(28, digits - 1 - magnitude)));
            }

            return number.Value.ToString("0.############################", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// True if the value is written with degree, minute or second signs.
        /// </summary>
        public static bool IsAngle(string value)
        {
            return GetAngleUnit(value) != AngleUnit.Unknown;
        }

        public static AngleUnit GetAngleUnit(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return AngleUnit.Unknown;
            }

            var match = AngleRegex.Match(value);
            return match.Success ? GetAngleUnit(match) : AngleUnit.Unknown;
        }

        /// <summary>
        /// True for a value written with one angle part only, or with none.
        /// </summary>
        public static bool IsSingleUnit(AngleUnit unit)
        {
            return unit == AngleUnit.Unknown || unit == AngleUnit.Degree || unit == AngleUnit.Minute || unit == AngleUnit.Second;
        }

        private static AngleUnit GetAngleUnit(Match match)
        {
            var degree = match.Groups["deg"].Success;
            var minute = match.Groups["min"].Success;
            var second = match.Groups["sec"].Success;

            if (degree)
            {
                return minute ? (second ? AngleUnit.DegreeMinuteSecond : AngleUnit.DegreeMinute) : (second ? AngleUnit.DegreeSecond : AngleUnit.Degree);
            }

            if (minute)
            {
                return second ? AngleUnit.MinuteSecond : AngleUnit.Minute;
            }

            return second ? AngleUnit.Second : AngleUnit.Unknown;
        }

        private static decimal ParseNumber(string text)
        {
            return string.IsNullOrEmpty(text) ? 0m : decimal.Parse(text.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture);
        }
    }
}
