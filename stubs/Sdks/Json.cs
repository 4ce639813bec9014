// Stands in for MiniJSON as shipped in the Facebook SDK (Facebook.MiniJSON.Json) and standalone (MiniJSON.Json):
// real JSON through System.Text.Json. Objects -> Dictionary<string,object>, arrays -> List<object>,
// integers -> long, other numbers -> double; invalid text -> null.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace Facebook.MiniJSON
{
    public static class Json
    {
        public static object Deserialize(string json)
        {
            if (json == null) return null;
            try { using (var doc = JsonDocument.Parse(json)) return Read(doc.RootElement); }
            catch (JsonException) { return null; }
        }

        static object Read(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    var dict = new Dictionary<string, object>();
                    foreach (var p in e.EnumerateObject()) dict[p.Name] = Read(p.Value);
                    return dict;
                case JsonValueKind.Array:
                    var list = new List<object>();
                    foreach (var i in e.EnumerateArray()) list.Add(Read(i));
                    return list;
                case JsonValueKind.String: return e.GetString();
                case JsonValueKind.Number: long n; return e.TryGetInt64(out n) ? (object)n : e.GetDouble();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                default: return null;
            }
        }

        public static string Serialize(object obj)
        {
            var ms = new MemoryStream();
            using (var w = new Utf8JsonWriter(ms, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                Write(w, obj);
            return Encoding.UTF8.GetString(ms.ToArray());
        }

        static void Write(Utf8JsonWriter w, object v)
        {
            switch (v)
            {
                case null: w.WriteNullValue(); break;
                case string s: w.WriteStringValue(s); break;
                case bool b: w.WriteBooleanValue(b); break;
                // Enums are written as their number here, while MiniJSON writes an enum through
                // ToString(), as its name in a string.
                case Enum _: w.WriteNumberValue(Convert.ToInt64(v)); break;
                case float f: w.WriteNumberValue(f); break;
                // Utf8JsonWriter throws on NaN or infinity, while MiniJSON writes them as bare
                // text.
                case double d: w.WriteNumberValue(d); break;
                case decimal m: w.WriteNumberValue(m); break;
                case ulong u: w.WriteNumberValue(u); break;
                case sbyte _: case byte _: case short _: case ushort _: case int _: case uint _: case long _:
                    w.WriteNumberValue(Convert.ToInt64(v)); break;
                // A DateTime becomes an ISO 8601 round-trip string here, while MiniJSON writes its
                // culture-dependent ToString().
                case DateTime t: w.WriteStringValue(t.ToString("o", CultureInfo.InvariantCulture)); break;
                case IDictionary dict:
                    w.WriteStartObject();
                    foreach (DictionaryEntry entry in dict) { w.WritePropertyName(entry.Key.ToString()); Write(w, entry.Value); }
                    w.WriteEndObject();
                    break;
                // Any IEnumerable becomes an array here, while MiniJSON makes arrays only of IList
                // values and writes other values as ToString() strings.
                case IEnumerable list:
                    w.WriteStartArray();
                    foreach (var item in list) Write(w, item);
                    w.WriteEndArray();
                    break;
                default: w.WriteStringValue(v.ToString()); break;
            }
        }
    }
}

namespace MiniJSON
{
    public static class Json
    {
        public static object Deserialize(string json) { return Facebook.MiniJSON.Json.Deserialize(json); }
        public static string Serialize(object obj) { return Facebook.MiniJSON.Json.Serialize(obj); }
    }
}
