using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Telvatec.Syretia.CrossCutting.Common
{
    /// <summary>
    /// The cultures the program's texts are given in, and the choice among them.
    /// </summary>
    public static class Localization
    {
        /// <summary>
        /// The languages of the texts, English first.
        /// </summary>
        public static List<CultureInfo> SupportedCultures { get; } = new List<CultureInfo>
        {
            new CultureInfo("en"),
            new CultureInfo("de"),
            new CultureInfo("fr"),
            new CultureInfo("it"),
            new CultureInfo("es"),
            new CultureInfo("zh"),
            new CultureInfo("cs"),
            new CultureInfo("bg"),
        };

        /// <summary>
        /// The supported culture nearest to the user's language of Windows.
        /// </summary>
        public static CultureInfo DefaultCulture => SelectCulture(CultureInfo.CurrentUICulture, SupportedCultures);

        /// <summary>
        /// The wanted culture if it is supported, else a supported one of the same language, else
        /// the first supported one.
        /// </summary>
        public static CultureInfo SelectCulture(CultureInfo wanted, ICollection<CultureInfo> supported)
        {
            return supported.FirstOrDefault(c => c.Equals(wanted))
                   ?? supported.FirstOrDefault(c => c.TwoLetterISOLanguageName == wanted?.TwoLetterISOLanguageName)
                   ?? supported.FirstOrDefault();
        }
    }
}
