// Stand-in for the MiniJSON plug-in: JSON text to and from Dictionary<string, object>,
// List<object>, string, long, double, bool and null. The parsing is handed to System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;

namespace MiniJSON
{
    public static class Json
    {
        /// <summary>Reads the first JSON value and leaves the text after it, as MiniJSON does (CommHandler.decode
        /// reads an answer whose hash follows the JSON). Null for text that does not start with JSON.</summary>
        public static object Deserialize(string json)
        {
            if (json == null) return null;
            try
            {
                Utf8JsonReader reader = new Utf8JsonReader(Encoding.UTF8.GetBytes(json));
                using (JsonDocument doc = JsonDocument.ParseValue(ref reader))
                {
                    return ToObject(doc.RootElement);
                }
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private static object ToObject(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    Dictionary<string, object> map = new Dictionary<string, object>();
                    foreach (JsonProperty p in e.EnumerateObject()) map[p.Name] = ToObject(p.Value);
                    return map;
                case JsonValueKind.Array:
                    List<object> list = new List<object>();
                    foreach (JsonElement item in e.EnumerateArray()) list.Add(ToObject(item));
                    return list;
                case JsonValueKind.String:
                    return e.GetString();
                case JsonValueKind.Number:
                    if (e.TryGetInt64(out long l)) return l;
                    return e.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    return null;
            }
        }

        /// <summary>Maps, lists, strings, numbers, booleans and null; anything else as its text.</summary>
        public static string Serialize(object obj)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (Utf8JsonWriter w = new Utf8JsonWriter(ms, new JsonWriterOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                {
                    Write(w, obj);
                }
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }

        private static void Write(Utf8JsonWriter w, object value)
        {
            switch (value)
            {
                case null: w.WriteNullValue(); break;
                case string s: w.WriteStringValue(s); break;
                case bool b: w.WriteBooleanValue(b); break;
                case char c: w.WriteStringValue(c.ToString()); break;
                case IDictionary map:
                    w.WriteStartObject();
                    foreach (DictionaryEntry kv in map)
                    {
                        w.WritePropertyName(kv.Key.ToString());
                        Write(w, kv.Value);
                    }
                    w.WriteEndObject();
                    break;
                // This case takes any IEnumerable, so sets and other non-list collections become
                // JSON arrays here; MiniJSON writes an array only for an IList and writes other
                // values as their ToString text.
                case IEnumerable list:
                    w.WriteStartArray();
                    foreach (object item in list) Write(w, item);
                    w.WriteEndArray();
                    break;
                case float f: w.WriteNumberValue(f); break;
                case double d: w.WriteNumberValue(d); break;
                case decimal m: w.WriteNumberValue(m); break;
                // Enums are written as their number in this stub; MiniJSON does not treat a boxed
                // enum as an integer type, so it writes the enum's name as a string.
                case Enum en: w.WriteNumberValue(Convert.ToInt64(en)); break;
                case IConvertible n when n is sbyte || n is byte || n is short || n is ushort || n is int || n is uint || n is long || n is ulong:
                    w.WriteNumberValue(Convert.ToDecimal(n, CultureInfo.InvariantCulture));
                    break;
                default: w.WriteStringValue(value.ToString()); break;
            }
        }
    }
}
