using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Media;
using Newtonsoft.Json;
using Telvatec.Syretia.CrossCutting.DataClasses;

namespace Telvatec.Syretia.Logic.CadCommands
{
    /// <summary>
    /// Writes the arguments of a CAD command line and reads the JSON results of the CAD engine.
    /// </summary>
    public static class CadCommandsExtensions
    {
        /// <summary>
        /// A text argument in double quotes, so that it may hold spaces.
        /// </summary>
        public static string ToCadString(this string value)
        {
            return "\"" + (value ?? string.Empty).Replace("\"", "\\\"") + "\"";
        }

        public static string ToCadString(this bool value)
        {
            return value ? "true" : "false";
        }

        public static string ToCadString(this int value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        public static string ToCadString(this double value)
        {
            return value.ToString("R", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The address of a native database.
        /// </summary>
        public static string ToCadString(this IntPtr value)
        {
            return value.ToInt64().ToString(CultureInfo.InvariantCulture);
        }

        public static string ToCadString(this Point3D value)
        {
            return value.X.ToCadString() + "," + value.Y.ToCadString() + "," + value.Z.ToCadString();
        }

        public static string ToCadString(this Color value)
        {
            return value.R.ToString(CultureInfo.InvariantCulture) + "," + value.G.ToString(CultureInfo.InvariantCulture) + "," + value.B.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Enumerations and flags are written as their number.
        /// </summary>
        public static string ToCadString(this Enum value)
        {
            return Convert.ToInt64(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Lists and parameter objects are written as JSON on one line.
        /// </summary>
        public static string ToCadString(this object value)
        {
            return value.GetJsonFromObject();
        }

        public static string GetJsonFromObject(this object value)
        {
            return JsonConvert.SerializeObject(value, Formatting.None);
        }

        public static string GetJsonFromCollection<T>(this IEnumerable<T> collection)
        {
            return JsonConvert.SerializeObject(collection, Formatting.None);
        }

        public static T GetObjectFromJson<T>(this string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        public static ICollection<T> GetCollectionFromJson<T>(this string json)
        {
            return JsonConvert.DeserializeObject<List<T>>(json);
        }
    }
}
