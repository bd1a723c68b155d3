/*
 * Holds an ordered list of stored values and mirrors each change into the KeyValueStorage journal
 * under Key. The single-item methods change m_items and then journal one command each. The bulk
 * methods change m_items without journalling, so a run of BulkClear and BulkAdd must end with
 * FinishBulk or the rewrite is never journalled. ToJson and FromJsonArray convert to and from the
 * stored form, an array under a member named l, which Value.FromJson hands to FromJsonArray.
 */
namespace MelriLor.Core.Storage;

using System.Collections;
using System.Collections.Generic;
using System.Text.Json.Nodes;

/// <summary>
/// A stored list. Single changes are journalled as list commands; a bulk rewrite (BulkClear,
/// BulkAdd, FinishBulk) is journalled once, as one LBLK.
/// </summary>
public class ListValue : Value, IEnumerable<Value>
{
    private readonly List<Value> m_items = new List<Value>();

    /// <summary>
    /// The storage key sent with every journal entry; nothing in this class sets it, so code in the
    /// same assembly must assign it.
    /// </summary>
    internal string Key { get; set; }

    public ListValue() { }

    public ListValue(IEnumerable<Value> items)
    {
        m_items.AddRange(items);
    }

    public int Count
    {
        get { return m_items.Count; }
    }

    public Value this[int index]
    {
        get { return m_items[index]; }
    }

    public void Add(Value item)
    {
        m_items.Add(item);
        KeyValueStorage.Journal(Key, Command.List.Add, item);
    }

    public void Insert(int index, Value item)
    {
        m_items.Insert(index, item);
        KeyValueStorage.Journal(Key, Command.List.Insert, index, item);
    }

    public void Remove(Value item)
    {
        // The remove is journalled even when the item is not in the list and List.Remove changed
        // nothing.
        m_items.Remove(item);
        KeyValueStorage.Journal(Key, Command.List.Remove, item);
    }

    public void RemoveAt(int index)
    {
        m_items.RemoveAt(index);
        KeyValueStorage.Journal(Key, Command.List.RemoveAt, index);
    }

    public void Clear()
    {
        m_items.Clear();
        KeyValueStorage.Journal(Key, Command.List.Clear);
    }

    public void BulkClear()
    {
        m_items.Clear();
    }

    public void BulkAdd(Value item)
    {
        m_items.Add(item);
    }

    public void FinishBulk()
    {
        // Journals a copy of the whole current contents as one BulkSet command.
        KeyValueStorage.Journal(Key, Command.List.BulkSet, m_items.ToArray());
    }

    public IEnumerator<Value> GetEnumerator()
    {
        return m_items.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    public override JsonNode ToJson()
    {
        var array = new JsonArray();
        foreach (var item in m_items)
        {
            array.Add(item.ToJson());
        }
        return new JsonObject { ["l"] = array };
    }

    internal static ListValue FromJsonArray(JsonArray array)
    {
        var list = new ListValue();
        foreach (var item in array)
        {
            // Adds to m_items directly, so building a list from storage journals nothing.
            list.m_items.Add(FromJson(item));
        }
        return list;
    }
}
