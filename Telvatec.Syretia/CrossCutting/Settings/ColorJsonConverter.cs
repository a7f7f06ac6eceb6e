/*
 * Converts WPF Color values to and from a small JSON object for Newtonsoft.Json, holding a Type
 * tag and one number per channel. WriteJson picks the tag from the alpha channel, and ReadJson
 * switches on that same tag to rebuild the color. The two methods must therefore agree on the tag
 * strings and property names. Both wrap any failure in a new Exception whose message names the
 * method, with the original kept as the inner exception.
 */
using System;
using System.Windows.Media;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Telvatec.Syretia.CrossCutting.Settings
{
    public class ColorJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            // Matches only Color itself: Color is a struct, so a Color? property is not assignable
            // here and is not routed to this converter by this check.
            return typeof(Color).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            try
            {
                JObject o = JObject.Load(reader);
                string colorType = o["Type"].ToString();
                switch (colorType)
                {
                    case "RGB":
                        // A missing channel property gives a null token, which Convert.ToInt32
                        // turns into 0. In an unchecked context the byte casts keep only the low
                        // eight bits, so 300 would become 44.
                        int r = Convert.ToInt32(o["R"]);
                        int g = Convert.ToInt32(o["G"]);
                        int b = Convert.ToInt32(o["B"]);
                        existingValue = Color.FromRgb((byte)r, (byte)g, (byte)b);
                        break;
                    case "ARGB":
                        int a = Convert.ToInt32(o["A"]);
                        r = Convert.ToInt32(o["R"]);
                        g = Convert.ToInt32(o["G"]);
                        b = Convert.ToInt32(o["B"]);
                        existingValue = Color.FromArgb((byte)a, (byte)r, (byte)g, (byte)b);
                        break;
                    default:
                        // An unknown or differently cased tag, such as "rgb", gives a fully
                        // transparent color with green 1 instead of throwing.
                        existingValue = Color.FromArgb(0, 0, 1, 0);
                        break;
                }

                return existingValue;
            }
            catch (Exception exception)
            {
                throw new Exception("ReadJson from ColorJsonConverter", exception);
            }
        }

        public override void WriteJson(JsonWriter writer, object obj, JsonSerializer serializer)
        {
            try
            {
                var color = (Color)obj;
                JObject colorJObject = new JObject();
                // Opaque colors are written without A, so (255,255,0,0) becomes
                // {"Type":"RGB","R":255,"G":0,"B":0}. Reading that back through FromRgb restores
                // alpha 255, so opaque colors round-trip.
                if (color.A < 255)
                {
                    colorJObject.Add(new JProperty("Type", "ARGB"));
                    colorJObject.Add(new JProperty("A", color.A));
                }
                else
                {
                    colorJObject.Add(new JProperty("Type", "RGB"));
                }
                colorJObject.Add(new JProperty("R", color.R));
                colorJObject.Add(new JProperty("G", color.G));
                colorJObject.Add(new JProperty("B", color.B));

                colorJObject.WriteTo(writer);
            }
            catch (Exception exception)
            {
                throw new Exception("WriteJson from ColorJsonConverter", exception);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this writer can write JSON.
        /// </summary>
        public override bool CanWrite => true;
    }
}
