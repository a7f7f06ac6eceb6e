/*
 * Static string helpers for export text: they cut a string to a maximum length, turn line breaks
 * into spaces, map a few symbols in a StringBuilder and strip characters outside U+0020 to U+00FF.
 */
using System;
using System.Text.RegularExpressions;
using System.Text;

namespace Telvatec.Syretia.Logic.Exporter
{
    public static class DfdExtensions
    {

        /// <summary>
        /// Matches one character outside U+0020 to U+00FF plus any whitespace after it, so tabs and
        /// line breaks vanish too.
        /// </summary>
        private static readonly Regex NonAnsi = new Regex(@"[^\u0020-\u00FF]\s*", RegexOptions.Compiled);
        public static string LimitLength(this string s, int maxLength)
        {
            if (string.IsNullOrWhiteSpace(s))
            {
                return s;
            }
            // Clamping keeps Substring in range: "abcdef" with 3 gives "abc", with -2 gives "",
            // with 10 the whole string.
            return s.Substring(0, Math.Min(Math.Max(0, maxLength), s.Length));
        }

        public static string RemoveLineBreaks(this string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return s;
            }
            s = s.Replace("\r", "");
            // CR goes first so "a\r\nb" becomes "a b" with a single space.
            s = s.Replace("\n", " ");
            return s;
        }
        /// <summary>
        /// Replaces 
        /// \u00B1 by \u00B1
        /// \u00B1 by \u00B1
        /// \u2300 by \u00F8
        /// \u2205 by \u00F8
        /// </summary>
        /// <param name="s"></param>
        public static void ReplaceSymbols(this StringBuilder s)
        {
            s.Replace("\u00B1", "\u00B1");
            s.Replace("\u00B1", "\u00B1");
            // The target U+00F8 lies inside the range RemoveNonAnsi keeps.
            s.Replace("\u2300", "\u00F8");
            s.Replace("\u2205", "\u00F8");
        }

        public static string RemoveNonAnsi(this string s)
        {
            return NonAnsi.Replace(s, string.Empty);
        }
    }
}
