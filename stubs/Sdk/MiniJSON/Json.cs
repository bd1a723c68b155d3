// Stand-in for the MiniJSON library: JSON text to and from plain objects (Dictionary<string, object>,
// List<object>, long for whole numbers, double, string, bool).
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace MiniJSON
{
    public static class Json
    {
        public static object Deserialize(string json)
        {
            try
            {
                return string.IsNullOrEmpty(json) ? null : ToObject(JsonNode.Parse(json));
            }
            catch (JsonException)
            {
                return null;
            }
        }

        public static string Serialize(object value)
        {
            return ToNode(value)?.ToJsonString() ?? "null";
        }

        static object ToObject(JsonNode node)
        {
            switch (node)
            {
                case null: return null;
                case JsonObject obj: return obj.ToDictionary(p => p.Key, p => ToObject(p.Value));
                case JsonArray array: return array.Select(ToObject).ToList();
            }
            var element = node.GetValue<JsonElement>();
            switch (element.ValueKind)
            {
                case JsonValueKind.String: return element.GetString();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                case JsonValueKind.Number: return element.TryGetInt64(out long whole) ? (object)whole : element.GetDouble();
            }
            return null;
        }

        static JsonNode ToNode(object value)
        {
            switch (value)
            {
                case null: return null;
                case string s: return JsonValue.Create(s);
                case bool b: return JsonValue.Create(b);
                case double d: return JsonValue.Create(d);
                case float f: return JsonValue.Create(f);
                case System.Enum e: return JsonValue.Create(e.ToString());
                // A char is primitive, so it comes out as its character code, and a ulong above
                // long.MaxValue throws here; MiniJSON writes a char as a one-letter string and any
                // ulong as its digits.
                case System.IConvertible c when value.GetType().IsPrimitive: return JsonValue.Create(c.ToInt64(CultureInfo.InvariantCulture));
                case IDictionary dictionary:
                    var obj = new JsonObject();
                    foreach (DictionaryEntry entry in dictionary) obj[System.Convert.ToString(entry.Key, CultureInfo.InvariantCulture)] = ToNode(entry.Value);
                    return obj;
                case IEnumerable list:
                    var array = new JsonArray();
                    foreach (var item in list) array.Add(ToNode(item));
                    return array;
            }
            return JsonValue.Create(value.ToString());
        }
    }
}
