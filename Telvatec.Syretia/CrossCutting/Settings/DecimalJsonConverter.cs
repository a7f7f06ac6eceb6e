/*
 * Writes decimal and nullable decimal values as raw JSON numbers in the invariant culture, and
 * leaves reading to Newtonsoft.Json's default handling.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace Telvatec.Syretia.CrossCutting.Settings
{
    /// <summary>
    /// Für den Fall, dass ein Decimalwert in scientific notation FormatException im DataContractJsonSerializer auslöst.
    /// </summary>
    public class DecimalJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(decimal) || objectType == typeof(decimal?);
        }

        /// <summary>
        /// Returning false makes the serializer skip this converter when reading, so normal
        /// deserialization does not reach the throwing ReadJson.
        /// </summary>
        public override bool CanRead => false;

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // The invariant culture keeps a '.' separator, so 1.5m is written as 1.5 rather than
            // 1,5 under a German culture. A null decimal? is not a decimal here and is written as
            // JSON null.
            if (value is decimal decimalValue)
                writer.WriteRawValue(decimalValue.ToString(CultureInfo.InvariantCulture));
            else
                writer.WriteNull();
        }
    }

}
