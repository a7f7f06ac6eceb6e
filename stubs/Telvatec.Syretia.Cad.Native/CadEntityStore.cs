// Stand-in for the program's own entities in a native drawing database: the stamps, stamp templates,
// characteristics and annotations that the CAD layer creates, modifies, deletes and undeletes with the
// "…FROMJSON" commands. Each is kept under a handle of its own with the values the commands gave it, and
// the "…TOJSON" queries answer with them; they are written behind the drawing's bytes and read back with it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Telvatec.Syretia.Cad
{
    internal sealed unsafe class CadEntityStore
    {
        private static readonly Dictionary<IntPtr, CadEntityStore> Stores = new Dictionary<IntPtr, CadEntityStore>();

        private static readonly byte[] Marker = Encoding.ASCII.GetBytes("\0STAND-IN CAD ENTITIES\0");

        private static readonly Regex EntityCommand = new Regex(
            "^(?:(?<kind>STAMP|TEMPLATE|CHARACTERISTIC)(?<action>CREATE|MODIFYS?|DELETE|UNDELETE|TO)|(?<action>CREATE|MODIFY|DELETE)(?<kind>ANNOTATION))(?:FROM)?JSON$");

        /// <summary>
        /// Kind, then handle, then the entity; deleted ones wait for an undelete.
        /// </summary>
        private Dictionary<string, Dictionary<string, JObject>> _entities = new Dictionary<string, Dictionary<string, JObject>>();

        private Dictionary<string, Dictionary<string, JObject>> _deleted = new Dictionary<string, Dictionary<string, JObject>>();

        private int _nextHandle = 0x100;

        internal static CadEntityStore Of(CCadDatabase* database)
        {
            lock (Stores)
            {
                if (!Stores.TryGetValue((IntPtr)database, out var store))
                {
                    store = new CadEntityStore();
                    Stores[(IntPtr)database] = store;
                }

                return store;
            }
        }

        internal static void Forget(CCadDatabase* database)
        {
            lock (Stores)
            {
                Stores.Remove((IntPtr)database);
            }
        }

        /// <summary>
        /// Runs an entity command; false when the verb is none. The answer is the handle of one
        /// created entity, a list of handles for a list, the entity or list asked for, or for
        /// annotations where each one stands.
        /// </summary>
        internal bool TryExecute(string verb, string arguments, out string json)
        {
            json = string.Empty;
            var match = EntityCommand.Match(verb);
            if (!match.Success)
            {
                return false;
            }

            var kind = match.Groups["kind"].Value;
            var action = match.Groups["action"].Value;
            var entities = Kind(_entities, kind);
            if (action == "TO")
            {
                var handle = arguments.Trim().Trim('"');
                json = handle.Equals("ALL", StringComparison.OrdinalIgnoreCase)
                    ? new JArray(entities.Values.Select(WithTemplateStyle).Select(Answer)).ToString(Formatting.None)
                    : entities.TryGetValue(handle, out var entity) ? Answer(WithTemplateStyle(entity)).ToString(Formatting.None) : string.Empty;
                return true;
            }

            var argument = JToken.Parse(arguments);
            var items = argument is JArray array ? array.ToList() : new List<JToken> { argument };
            var answers = new JArray();
            foreach (var item in items)
            {
                var handle = item is JObject itemObject ? (string)itemObject["Handle"] : (string)item;
                if (action == "CREATE")
                {
                    handle = (_nextHandle++).ToString("X");
                    var entity = (JObject)item.DeepClone();
                    entity["Handle"] = handle;
                    if (kind == "STAMP" && !(entity["Center"] is JObject))
                    {
                        // A stamp given no centre is placed on its destination.
                        entity["Center"] = entity["Destination"];
                    }

                    entities[handle] = entity;
                    answers.Add(kind == "ANNOTATION" ? Hit(entity) : handle);
                }
                else if (action.StartsWith("MODIFY") && handle != null && entities.TryGetValue(handle, out var entity))
                {
                    // Values left null stay as they were; a stamp's template flags are set, added or cleared.
                    var add = (int?)item["AddTemplateBitFlags"];
                    var clear = (int?)item["ClearTemplateBitFlags"];
                    entity.Merge(item, new JsonMergeSettings { MergeNullValueHandling = MergeNullValueHandling.Ignore });
                    entity.Remove("AddTemplateBitFlags");
                    entity.Remove("ClearTemplateBitFlags");
                    if (add != null || clear != null)
                    {
                        entity["TemplateBitFlags"] = (((int?)entity["TemplateBitFlags"] ?? 0) | (add ?? 0)) & ~(clear ?? 0);
                    }

                    answers.Add(kind == "ANNOTATION" ? Hit(entity) : handle);
                }
                else if (action == "DELETE" && handle != null && entities.TryGetValue(handle, out var deleted))
                {
                    entities.Remove(handle);
                    Kind(_deleted, kind)[handle] = deleted;
                }
                else if (action == "UNDELETE" && handle != null && Kind(_deleted, kind).TryGetValue(handle, out var restored))
                {
                    Kind(_deleted, kind).Remove(handle);
                    entities[handle] = restored;
                }
            }

            if (action == "CREATE" || (action.StartsWith("MODIFY") && kind == "ANNOTATION"))
            {
                json = argument is JArray ? answers.ToString(Formatting.None)
                    : answers.Count == 0 ? string.Empty
                    : answers[0].Type == JTokenType.String ? (string)answers[0] : answers[0].ToString(Formatting.None);
            }

            return true;
        }

        /// <summary>
        /// The kept entities as they are written behind the drawing's bytes; none, nothing.
        /// </summary>
        internal byte[] Write(byte[] content)
        {
            if (_entities.Values.All(e => e.Count == 0))
            {
                return content;
            }

            var state = new JObject { ["NextHandle"] = _nextHandle, ["Entities"] = JObject.FromObject(_entities) };
            return content.Concat(Marker).Concat(Encoding.UTF8.GetBytes(state.ToString(Formatting.None))).ToArray();
        }

        /// <summary>
        /// Takes the entities written behind the bytes of a file that is read, in place of the ones
        /// kept so far, and gives the drawing's own bytes.
        /// </summary>
        internal byte[] Read(byte[] content)
        {
            _entities = new Dictionary<string, Dictionary<string, JObject>>();
            _deleted = new Dictionary<string, Dictionary<string, JObject>>();
            for (var start = content.Length - Marker.Length; start >= 0; start--)
            {
                var length = 0;
                while (length < Marker.Length && content[start + length] == Marker[length])
                {
                    length++;
                }

                if (length == Marker.Length)
                {
                    var state = JObject.Parse(Encoding.UTF8.GetString(content, start + Marker.Length, content.Length - start - Marker.Length));
                    _nextHandle = (int)state["NextHandle"];
                    _entities = state["Entities"].ToObject<Dictionary<string, Dictionary<string, JObject>>>();
                    return content.Take(start).ToArray();
                }
            }

            return content;
        }

        /// <summary>
        /// The model holds no drawing of the stand-in's own, so its extents are the box around the
        /// centres and destinations of the stamps, in the stand-in's unrotated view; all zero when there are none.
        /// </summary>
        internal string Extents()
        {
            var points = Kind(_entities, "STAMP").Values.SelectMany(s => new[] { s["Center"], s["Destination"] }).OfType<JObject>().ToList();
            var extents = new JObject();
            foreach (var axis in new[] { "X", "Y", "Z" })
            {
                extents["Min" + axis] = points.Count == 0 ? 0.0 : points.Min(p => (double)p[axis]);
                extents["Max" + axis] = points.Count == 0 ? 0.0 : points.Max(p => (double)p[axis]);
            }

            extents["RotationAngle"] = 0.0;
            return extents.ToString(Formatting.None);
        }

        private static Dictionary<string, JObject> Kind(Dictionary<string, Dictionary<string, JObject>> entities, string kind)
        {
            if (!entities.TryGetValue(kind, out var result))
            {
                result = new Dictionary<string, JObject>();
                entities[kind] = result;
            }

            return result;
        }

        /// <summary>
        /// A stamp given no style is drawn in its template's.
        /// </summary>
        private JObject WithTemplateStyle(JObject entity)
        {
            if (entity["Style"] is JObject || !(entity["TemplateHandle"] is JValue template)
                || !Kind(_entities, "TEMPLATE").TryGetValue((string)template, out var templateEntity) || !(templateEntity["Style"] is JObject style))
            {
                return entity;
            }

            var answer = (JObject)entity.DeepClone();
            answer["Style"] = style.DeepClone();
            return answer;
        }

        /// <summary>
        /// A stamp without view extents of its own is shown in the box around its centre and
        /// destination.
        /// </summary>
        private static JObject Answer(JObject entity)
        {
            var center = entity["Center"] as JObject;
            var destination = entity["Destination"] as JObject;
            if (entity["ViewExtentsMin"] is JObject || center == null || destination == null)
            {
                return entity;
            }

            var answer = (JObject)entity.DeepClone();
            answer["ViewExtentsMin"] = Box(center, destination, Math.Min);
            answer["ViewExtentsMax"] = Box(center, destination, Math.Max);
            return answer;
        }

        private static JObject Box(JObject first, JObject second, Func<double, double, double> pick)
        {
            return new JObject
            {
                ["X"] = pick((double)first["X"], (double)second["X"]),
                ["Y"] = pick((double)first["Y"], (double)second["Y"]),
                ["Z"] = pick((double)first["Z"], (double)second["Z"])
            };
        }

        /// <summary>
        /// Where an annotation stands, as the annotation commands answer it.
        /// </summary>
        private static JObject Hit(JObject annotation)
        {
            return new JObject
            {
                ["Handle"] = annotation["Handle"],
                ["Position"] = new JObject { ["X"] = annotation["X"], ["Y"] = annotation["Y"], ["Z"] = annotation["Z"] },
                ["Angle"] = annotation["Angle"],
                ["FontSize"] = annotation["FontSize"],
                ["Size"] = new JObject { ["X"] = annotation["Width"], ["Y"] = annotation["Height"], ["Z"] = 0.0 }
            };
        }
    }
}
