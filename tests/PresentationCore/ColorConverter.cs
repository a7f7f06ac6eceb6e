// Test-side filler for Mono (no PresentationCore there): System.Windows.Media.ColorConverter, reading #RGB, #ARGB,
// #RRGGBB, #AARRGGBB and the names of Colors.
using System.ComponentModel;
using System.Globalization;

namespace System.Windows.Media
{
    public class ColorConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) => sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) => value is string text ? ConvertFromString(text) : base.ConvertFrom(context, culture, value);

        /// <summary>
        /// Null gives null rather than an exception. Surrounding spaces are ignored, and names
        /// match the static properties of Colors case-insensitively.
        /// </summary>
        public static object ConvertFromString(string value)
        {
            if (value == null)
            {
                return null;
            }

            var text = value.Trim();
            if (!text.StartsWith("#"))
            {
                var named = typeof(Colors).GetProperty(text, Reflection.BindingFlags.Public | Reflection.BindingFlags.Static | Reflection.BindingFlags.IgnoreCase);
                return named?.GetValue(null) ?? throw new FormatException("Token is not valid: " + value);
            }

            var hex = text.Substring(1);
            // Each short-form digit is doubled: "F0A" becomes "FF00AA", and "8F0A" becomes
            // "88FF00AA".
            if (hex.Length == 3 || hex.Length == 4)
            {
                hex = string.Concat(Linq.Enumerable.Select(hex, c => new string(c, 2)));
            }

            // Six digits carry no alpha, so the colour is made fully opaque: "FF00AA" becomes
            // "FFFF00AA".
            if (hex.Length == 6)
            {
                hex = "FF" + hex;
            }

            // Any other length, such as a bare "#" or five or seven digits, fails here, as does a
            // digit that is not hex.
            if (hex.Length != 8 || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var argb))
            {
                throw new FormatException("Token is not valid: " + value);
            }

            // The alpha channel is the top byte: 0xFFFF00AA gives A=FF, R=FF, G=00, B=AA.
            return Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
        }
    }
}
