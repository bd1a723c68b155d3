/*
 * Wraps one scalar as an object and normalises it when constructed: int, short, byte and uint
 * become long, and float becomes double. Equality, ToJson and To<T> therefore see a long, double,
 * bool, string, DateTime or null, while other objects pass through unchanged. The implicit
 * operators let plain values in and out, and every outward conversion goes through To<T>. ToJson
 * writes an object with one member whose name marks the type. FromJson reads the first member it
 * recognises and passes l and m to ListValue and DictionaryValue.
 */
namespace MelriLor.Core.Storage;

using System;
using System.Globalization;
using System.Text.Json.Nodes;

/// <summary>
/// One stored value: a number, a flag, a text or a time, converting to and from the plain types.
/// ListValue and DictionaryValue hold several.
/// </summary>
public class Value
{
    /// <summary>
    /// Null when the protected constructor is used, as ListValue does.
    /// </summary>
    private readonly object m_value;

    protected Value() { }

    public Value(object value)
    {
        // Example: new Value(5) stores 5L and new Value(1.5f) stores 1.5 as a double, so new
        // Value(5).Equals(new Value(5L)) is true.
        m_value = value is int || value is short || value is byte || value is uint ? Convert.ToInt64(value)
            : value is float f ? (double)f
            : value;
    }

    public object Raw
    {
        get { return m_value; }
    }

    public static implicit operator Value(int v) { return new Value(v); }
    public static implicit operator Value(long v) { return new Value(v); }
    public static implicit operator Value(float v) { return new Value(v); }
    public static implicit operator Value(double v) { return new Value(v); }
    public static implicit operator Value(bool v) { return new Value(v); }
    public static implicit operator Value(string v) { return new Value(v); }
    public static implicit operator Value(DateTime v) { return new Value(v); }

    public static implicit operator int(Value v) { return v.To<int>(); }
    public static implicit operator long(Value v) { return v.To<long>(); }
    public static implicit operator float(Value v) { return v.To<float>(); }
    public static implicit operator double(Value v) { return v.To<double>(); }
    public static implicit operator bool(Value v) { return v.To<bool>(); }
    /// <summary>
    /// Only this conversion accepts a null Value and gives null; the others call To on v directly.
    /// </summary>
    public static implicit operator string(Value v) { return v == null ? null : v.To<string>(); }
    public static implicit operator DateTime(Value v) { return v.To<DateTime>(); }

    /// <summary>
    /// Converts the stored value to T; a time converts through its ticks.
    /// </summary>
    public T To<T>()
    {
        object value = m_value;
        // A stored object that already is a T comes back unchanged, such as a stored long asked
        // for as long or as object.
        if (value is T same)
        {
            return same;
        }
        Type type = typeof(T);
        // A stored null gives default(T): 0, false, null or DateTime.MinValue.
        if (value == null)
        {
            return default(T);
        }
        // Any DateTime target reads the stored value as UTC ticks; a stored DateTime was already
        // returned above.
        if (type == typeof(DateTime))
        {
            return (T)(object)new DateTime(Convert.ToInt64(value, CultureInfo.InvariantCulture), DateTimeKind.Utc);
        }
        // From here a stored time counts as its Ticks, so To<long>() on a time gives its tick
        // count.
        if (value is DateTime time)
        {
            value = time.Ticks;
        }
        // Enums are built from a long, so a stored 2.0 gives the member whose value is 2.
        if (type.IsEnum)
        {
            return (T)Enum.ToObject(type, Convert.ToInt64(value, CultureInfo.InvariantCulture));
        }
        if (type == typeof(string))
        {
            return (T)(object)Convert.ToString(value, CultureInfo.InvariantCulture);
        }
        // Invariant culture makes a stored string "1.5" give 1.5 as a double whatever the device
        // culture; text that does not parse throws.
        return (T)Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
    }

    public override string ToString()
    {
        return Convert.ToString(m_value, CultureInfo.InvariantCulture);
    }

    public override bool Equals(object obj)
    {
        return obj is Value other && Equals(m_value, other.m_value);
    }

    public override int GetHashCode()
    {
        // Hashes the normalised object, which is what Equals compares, so equal Values hash alike.
        return m_value == null ? 0 : m_value.GetHashCode();
    }

    /// <summary>
    /// The stored form: an object of one member whose name tells the type.
    /// </summary>
    public virtual JsonNode ToJson()
    {
        switch (m_value)
        {
            case long l: return new JsonObject { ["i"] = l };
            case double d: return new JsonObject { ["d"] = d };
            case bool b: return new JsonObject { ["b"] = b };
            case string s: return new JsonObject { ["s"] = s };
            case DateTime t: return new JsonObject { ["t"] = t.Ticks };
            // Null, and any type not listed above, is written as n with a null value.
            default: return new JsonObject { ["n"] = null };
        }
    }

    public static Value FromJson(JsonNode node)
    {
        // The cast throws for a node that is not a JSON object.
        var obj = (JsonObject)node;
        foreach (var pair in obj)
        {
            switch (pair.Key)
            {
                case "i": return new Value(pair.Value.GetValue<long>());
                case "d": return new Value(pair.Value.GetValue<double>());
                case "b": return new Value(pair.Value.GetValue<bool>());
                case "s": return new Value(pair.Value.GetValue<string>());
                // Ticks are read back as UTC, whatever the kind of the time that was written.
                case "t": return new Value(new DateTime(pair.Value.GetValue<long>(), DateTimeKind.Utc));
                case "l": return ListValue.FromJsonArray((JsonArray)pair.Value);
                case "m": return DictionaryValue.FromJsonObject((JsonObject)pair.Value);
            }
        }
        // An object with no known member, such as the n form, reads back as a null Value.
        return new Value(null);
    }
}
