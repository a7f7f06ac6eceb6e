using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.CrossCutting.DataModel.Enums;

namespace Telvatec.Syretia.CrossCutting.Common
{
    /// <summary>
    /// Extension methods for strings, collections, ids and file names used throughout the program.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Characters the CAD text analysis puts around text that stands inside a drawn shape.
        /// </summary>
        private static readonly char[] GeomMarkings = { '\u0001', '\u0002' };

        /// <summary>
        /// Leading marks before a class symbol that are taken off before the symbol is read.
        /// </summary>
        public static IEnumerable<string> ToRemove { get; } = new[] { "<<", "<", "-" };

        /// <summary>
        /// A random name that can serve as file or folder name.
        /// </summary>
        public static string GetRandomFilenameWithoutExtension()
        {
            return Path.GetFileNameWithoutExtension(Path.GetRandomFileName());
        }

        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        public static bool IsNullOrEmpty<T>(this IEnumerable<T> source)
        {
            return source == null || !source.Any();
        }

        /// <summary>
        /// True if the collection is not null and holds an item.
        /// </summary>
        public static bool NotNullAny<T>(this IEnumerable<T> source)
        {
            return source != null && source.Any();
        }

        public static IEnumerable<T> WhereNotNull<T>(this IEnumerable<T> source)
        {
            return source.Where(item => item != null);
        }

        /// <summary>
        /// True if both collections have as many items and each item of the one has a match in the
        /// other.
        /// </summary>
        public static bool ContainsSameElementsAs<TFirst, TSecond>(this IEnumerable<TFirst> first, IEnumerable<TSecond> second, Func<TFirst, TSecond, bool> match)
        {
            var firstList = (first ?? Enumerable.Empty<TFirst>()).ToList();
            var secondList = (second ?? Enumerable.Empty<TSecond>()).ToList();
            return firstList.Count == secondList.Count
                   && firstList.All(a => secondList.Any(b => match(a, b)))
                   && secondList.All(b => firstList.Any(a => match(a, b)));
        }

        public static bool ContainsSameElementsAs<T>(this IEnumerable<T> first, IEnumerable<T> second)
        {
            return first.ContainsSameElementsAs(second, (a, b) => EqualityComparer<T>.Default.Equals(a, b));
        }

        /// <summary>
        /// The greatest item, or the default value if there is none.
        /// </summary>
        public static T MaxOrDefault<T>(this IEnumerable<T> source, T defaultValue)
        {
            return source.DefaultIfEmpty(defaultValue).Max();
        }

        public static bool IsNullOrEmptyGuid(this Guid? id)
        {
            return !id.HasValue || id.Value == Guid.Empty;
        }

        /// <summary>
        /// The id as 32 hex digits without dashes.
        /// </summary>
        public static string AsShortString(this Guid id)
        {
            return id.ToString("N");
        }

        /// <summary>
        /// True if the path is too long for the Windows file functions (260 characters).
        /// </summary>
        public static bool IsPathTooLong(this string path)
        {
            return path.Length >= 260;
        }

        /// <summary>
        /// Puts the suffix between the file name and its extension: "a\b.dxf" + "-1" gives "a\b-1.dxf".
        /// </summary>
        public static string AppendToFilename(this string path, string suffix)
        {
            var fileName = Path.GetFileNameWithoutExtension(path) + suffix + Path.GetExtension(path);
            var directory = Path.GetDirectoryName(path);
            return string.IsNullOrEmpty(directory) ? fileName : Path.Combine(directory, fileName);
        }

        public static string IntArrayToCsv(this int[] values)
        {
            return string.Join(",", values);
        }

        /// <summary>
        /// The numbers of a comma-separated list; none for null or an empty text.
        /// </summary>
        public static int[] CsvToIntArray(this string csv)
        {
            return (csv ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => int.Parse(s.Trim())).ToArray();
        }

        /// <summary>
        /// The number text without blanks.
        /// </summary>
        public static string CleanupDecimal(this string value)
        {
            return new string(value.Where(c => !char.IsWhiteSpace(c)).ToArray());
        }

        /// <summary>
        /// The number or angle (in decimal degrees) of the text; null if it is neither.
        /// </summary>
        public static decimal? ConvertToDecimal(this string value)
        {
            return AngleConverter.ConvertToDecimal(value);
        }

        public static bool IsAngle(this string value)
        {
            return AngleConverter.IsAngle(value);
        }

        /// <summary>
        /// True for a characteristic of an angle class or with a nominal value written as angle.
        /// </summary>
        public static bool IsAngle(this Characteristic characteristic)
        {
            return characteristic.Class?.ClassGroup == ClassGroup.Angle || AngleConverter.IsAngle(characteristic.NominalValue);
        }

        public static AngleConverter.AngleUnit GetAngleUnit(this string value)
        {
            return AngleConverter.GetAngleUnit(value);
        }

        /// <summary>
        /// A "+" in front of a value that has no sign; empty values stay as they are.
        /// </summary>
        public static string WithLeadingPlus(this string value)
        {
            if (string.IsNullOrEmpty(value) || value.StartsWith("+") || value.StartsWith("-"))
            {
                return value;
            }

            return "+" + value;
        }

        /// <summary>
        /// The text without the shape marks of the CAD text analysis.
        /// </summary>
        public static string WithoutGeomMarkings(this string value)
        {
            return value == null ? null : new string(value.Where(c => !GeomMarkings.Contains(c)).ToArray());
        }

        /// <summary>
        /// True for an empty value and for a value that reads as zero.
        /// </summary>
        public static bool IsEffectiveNull(this string value)
        {
            return string.IsNullOrWhiteSpace(value) || AngleConverter.ConvertToDecimal(value) == 0;
        }

        /// <summary>
        /// True if whole ends with this text; rest is then what comes before it.
        /// </summary>
        public static bool IsSuffix(this string suffix, string whole, out string rest)
        {
            if (whole != null && whole.EndsWith(suffix))
            {
                rest = whole.Substring(0, whole.Length - suffix.Length);
                return true;
            }

            rest = null;
            return false;
        }

        public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                collection.Add(item);
            }
        }

        public static bool EqualsAny(this string value, StringComparison comparison, params string[] candidates)
        {
            return candidates.Any(c => string.Equals(value, c, comparison));
        }

        public static bool ContainsDuplicates<T>(this IEnumerable<T> source)
        {
            var list = source.ToList();
            return list.Distinct().Count() != list.Count;
        }

        public static StringBuilder ReplaceInvalidFilenameChars(this StringBuilder builder, char replacement)
        {
            foreach (var c in Path.GetInvalidFileNameChars())
            {
                builder.Replace(c, replacement);
            }

            return builder;
        }

        public static string ReplaceInvalidFilenameChars(this string value, char replacement)
        {
            return new StringBuilder(value).ReplaceInvalidFilenameChars(replacement).ToString();
        }

        public static bool ContainsInvalidFilenameChars(this string value)
        {
            return value != null && value.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0;
        }

        /// <summary>
        /// Carriage returns are dropped and line feeds become blanks.
        /// </summary>
        public static string RemoveLineFeeds(this string value)
        {
            return value?.Replace("\r", string.Empty).Replace("\n", " ");
        }

        /// <summary>
        /// Calls the action with the value unless the value is null.
        /// </summary>
        public static void IfNotNull<T>(this T value, Action<T> action)
        {
            if (value != null)
            {
                action(value);
            }
        }

        /// <summary>
        /// True if both hold the same translations: per language the same texts.
        /// </summary>
        public static bool EqualsLocalizable<T>(this ICollection<T> first, ICollection<T> second) where T : ILocalized
        {
            if (first == null || second == null)
            {
                return first == null && second == null;
            }

            var stringProperties = typeof(T).GetProperties().Where(p => p.PropertyType == typeof(string)).ToList();
            return first.Count == second.Count
                   && first.All(a => second.Any(b => stringProperties.All(p => Equals(p.GetValue(a), p.GetValue(b)))));
        }
    }
}
