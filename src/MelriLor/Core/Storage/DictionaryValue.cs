/*
 * Keeps named Values in memory and reports each change to KeyValueStorage.Journal under its own
 * Key. The indexer setter, Remove and Clear journal one command each. BulkClear and BulkSet change
 * memory only; FinishBulk then journals the whole content at once. Key is null until the store
 * assigns one, and Journal drops commands with a null key, so changes to an unkeyed dictionary are
 * never journalled.
 */
namespace MelriLor.Core.Storage;

using System.Collections;
using System.Collections.Generic;
using System.Text.Json.Nodes;

/// <summary>
/// A stored dictionary of values by name. Single changes are journalled as dictionary commands;
/// a bulk rewrite (BulkClear, BulkSet, FinishBulk) is journalled once, as one DBLK.
/// </summary>
public class DictionaryValue : Value, IEnumerable<KeyValuePair<string, Value>>
{
    private readonly Dictionary<string, Value> m_items = new Dictionary<string, Value>();

    internal string Key { get; set; }

    public DictionaryValue() { }

    /// <summary>
    /// Entries are copied without journalling; KeyValueStorage.SetDictionary calls FinishBulk
    /// afterwards.
    /// </summary>
    public DictionaryValue(IEnumerable<KeyValuePair<string, Value>> items)
    {
        foreach (var pair in items)
        {
            m_items[pair.Key] = pair.Value;
        }
    }

    public int Count
    {
        get { return m_items.Count; }
    }

    public Value this[string key]
    {
        // A missing key throws KeyNotFoundException.
        get { return m_items[key]; }
        set
        {
            m_items[key] = value;
            KeyValueStorage.Journal(Key, Command.Dictionary.Add, key, value);
        }
    }

    public bool ContainsKey(string key)
    {
        return m_items.ContainsKey(key);
    }

    public void Remove(string key)
    {
        m_items.Remove(key);
        // This is journalled even when the key was not there.
        KeyValueStorage.Journal(Key, Command.Dictionary.Remove, key);
    }

    public void Clear()
    {
        m_items.Clear();
        KeyValueStorage.Journal(Key, Command.Dictionary.Clear);
    }

    public void BulkClear()
    {
        m_items.Clear();
    }

    public void BulkSet(string key, Value value)
    {
        m_items[key] = value;
    }

    public void FinishBulk()
    {
        // Keys and values are flattened in turn: {a: 1, b: 2} becomes a, 1, b, 2.
        var arguments = new List<Value>();
        foreach (var pair in m_items)
        {
            arguments.Add(pair.Key);
            arguments.Add(pair.Value);
        }
        KeyValueStorage.Journal(Key, Command.Dictionary.BulkSet, arguments.ToArray());
    }

    public T Get<T>(string key)
    {
        return Get(key, default(T));
    }

    /// <summary>
    /// The value under key converted to T, or defaultValue when the key is missing.
    /// </summary>
    public T Get<T>(string key, T defaultValue)
    {
        Value value;
        // A stored null counts as missing.
        return m_items.TryGetValue(key, out value) && value != null ? value.To<T>() : defaultValue;
    }

    public bool TryGetValue<T>(string key, out T result)
    {
        Value value;
        if (m_items.TryGetValue(key, out value) && value != null)
        {
            // When the stored Value already is a T, it is returned itself without conversion.
            result = value is T same ? same : value.To<T>();
            return true;
        }
        result = default(T);
        return false;
    }

    public IEnumerator<KeyValuePair<string, Value>> GetEnumerator()
    {
        return m_items.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    public override JsonNode ToJson()
    {
        var obj = new JsonObject();
        foreach (var pair in m_items)
        {
            obj[pair.Key] = pair.Value.ToJson();
        }
        // Entries are wrapped in an object under "m".
        return new JsonObject { ["m"] = obj };
    }

    /// <summary>
    /// Reads every property of obj as an entry, with no "m" wrapper expected. It writes m_items
    /// directly, so nothing is journalled and Key stays null.
    /// </summary>
    internal static DictionaryValue FromJsonObject(JsonObject obj)
    {
        var dictionary = new DictionaryValue();
        foreach (var pair in obj)
        {
            dictionary.m_items[pair.Key] = FromJson(pair.Value);
        }
        return dictionary;
    }
}
