/*
 * Converts between JSON text and plain .NET values through System.Text.Json nodes. Deserialise
 * parses text into a JsonNode tree, and ToObject walks that tree into dictionaries, lists and
 * scalars. Serialise runs the reverse walk in ToNode and writes the resulting tree as text. Both
 * directions recurse through every level of nesting.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

/// <summary>
/// JSON to and from plain objects: objects become Dictionary&lt;string, object&gt;, arrays
/// List&lt;object&gt;, whole numbers long and other numbers double.
/// </summary>
public static class JSON
{
    public static object Deserialise(string json)
    {
        // Empty input, malformed JSON and the literal null all return null, so callers can't tell
        // them apart.
        if (string.IsNullOrEmpty(json))
        {
            return null;
        }
        try
        {
            return ToObject(JsonNode.Parse(json));
        }
        catch (JsonException)
        {
            return null;
        }
    }

    /// <summary>
    /// Writes value as JSON; sortKeys orders each object's keys, so equal data gives equal text.
    /// </summary>
    public static string Serialise(object value, bool prettyPrint = false, bool sortKeys = false)
    {
        // A null value gives the text null.
        return ToNode(value, sortKeys)?.ToJsonString(new JsonSerializerOptions { WriteIndented = prettyPrint }) ?? "null";
    }

    static object ToObject(JsonNode node)
    {
        switch (node)
        {
            case null:
                return null;
            case JsonObject obj:
                return obj.ToDictionary(p => p.Key, p => ToObject(p.Value));
            case JsonArray array:
                return array.Select(ToObject).ToList();
        }
        var element = node.GetValue<JsonElement>();
        switch (element.ValueKind)
        {
            case JsonValueKind.String: return element.GetString();
            case JsonValueKind.True: return true;
            case JsonValueKind.False: return false;
            case JsonValueKind.Number:
                long whole;
                // Numbers that fit a long stay whole. 9223372036854775808 is one past
                // long.MaxValue, so it comes back as a double.
                return element.TryGetInt64(out whole) ? (object)whole : element.GetDouble();
        }
        return null;
    }

    static JsonNode ToNode(object value, bool sortKeys)
    {
        // Case order matters. String comes before IEnumerable so text isn't written as an array of
        // characters. Bool comes before the primitive case so true isn't written as 1. IDictionary
        // comes before IEnumerable so maps become objects.
        switch (value)
        {
            case null: return null;
            // A node can have only one parent, so a given node is copied into the new tree rather
            // than moved.
            case JsonNode node: return node.DeepClone();
            case string s: return JsonValue.Create(s);
            case bool b: return JsonValue.Create(b);
            case System.Enum e: return JsonValue.Create(e.ToString());
            case double d: return JsonValue.Create(d);
            case float f: return JsonValue.Create(f);
            case decimal m: return JsonValue.Create(m);
            // Remaining primitives are written as integers, so the char 'A' becomes 65.
            case System.IConvertible c when value.GetType().IsPrimitive: return JsonValue.Create(c.ToInt64(CultureInfo.InvariantCulture));
            case System.Collections.IDictionary dictionary:
                var obj = new JsonObject();
                var keys = dictionary.Keys.Cast<object>().Select(k => System.Convert.ToString(k, CultureInfo.InvariantCulture));
                // Ordinal sorting puts uppercase first: keys "b", "B", "a" come out as B, a, b.
                foreach (var key in sortKeys ? keys.OrderBy(k => k, System.StringComparer.Ordinal) : keys)
                {
                    obj[key] = ToNode(dictionary[key], sortKeys);
                }
                return obj;
            case System.Collections.IEnumerable list:
                var array = new JsonArray();
                foreach (var item in list)
                {
                    array.Add(ToNode(item, sortKeys));
                }
                return array;
        }
        // Any other object is written as its ToString text.
        return JsonValue.Create(value.ToString());
    }
}
