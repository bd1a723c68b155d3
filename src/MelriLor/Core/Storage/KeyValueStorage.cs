/*
 * Holds the profile as named Values in one shared instance and keeps a journal of changes to them.
 * Every static setter changes m_values and calls Journal, which queues a JSON array of command
 * name, key and arguments in m_pending. Flush appends those arrays to the file, one per line. Load
 * replaces the instance and replays the file, or its .bak copy when the file isn't valid JSON,
 * with journalling switched off. It then rewrites the file through ExportToFile as one command per
 * key, which also empties the queue. Anything journalled but not flushed before Load is lost,
 * because Load starts from a new instance.
 */
namespace MelriLor.Core.Storage;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

/// <summary>
/// The profile's key-value store. Every change is journalled as a command (Command.cs); Flush
/// appends the pending commands to a file under Application.persistentDataPath, and Load replays
/// that file through a Journal, then rewrites it as one bulk command per key.
/// </summary>
public class KeyValueStorage
{
    public const string FileName = "profile.kvs";

    /// <summary>
    /// Instance creates this on first use, and each Load replaces it.
    /// </summary>
    private static KeyValueStorage s_instance;

    private readonly Dictionary<string, Value> m_values = new Dictionary<string, Value>();
    /// <summary>
    /// Holds the commands journalled since the last Flush or the last export to FilePath.
    /// </summary>
    private readonly List<JsonArray> m_pending = new List<JsonArray>();
    /// <summary>
    /// True while ReadFile replays a file; Journal then queues nothing, so replayed commands aren't
    /// written again.
    /// </summary>
    private bool m_replaying;

    public static KeyValueStorage Instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = new KeyValueStorage();
            }
            return s_instance;
        }
    }

    public static string FilePath
    {
        // This follows Application.persistentDataPath, which Driver.Start points at its data
        // folder.
        get { return Path.Combine(UnityEngine.Application.persistentDataPath, FileName); }
    }

    /// <summary>
    /// Forgets what is in memory and reads the stored journal again, or its backup when the journal
    /// can't be read.
    /// </summary>
    public static void Load()
    {
        s_instance = new KeyValueStorage();
        try
        {
            // A missing file leaves the store empty, and the export below then writes an empty
            // file.
            s_instance.ReadFile(FilePath);
        }
        catch (System.Text.Json.JsonException)
        {
            s_instance = new KeyValueStorage();
            s_instance.ReadFile(FilePath + ".bak");
        }
        // Compacts the file to what the replay produced, so the next Flush appends to a short
        // file.
        s_instance.ExportToFile(FilePath);
    }

    public static Value GetValue(string key, Value defaultValue)
    {
        Value value;
        return Instance.m_values.TryGetValue(key, out value) ? value : defaultValue;
    }

    public static void SetValue(string key, Value value)
    {
        Instance.m_values[key] = value;
        Journal(key, Command.Single.Set, value);
    }

    public static bool Contains(string key)
    {
        return Instance.m_values.ContainsKey(key);
    }

    public static void Remove(string key)
    {
        // Journals only when a key was actually removed.
        if (Instance.m_values.Remove(key))
        {
            Journal(key, Command.Generic.Remove);
        }
    }

    public static void Clear()
    {
        Instance.m_values.Clear();
        // The key is empty rather than null, so Journal still queues the clear.
        Journal(string.Empty, Command.Generic.Clear);
    }

    public static bool TryGetKeyValue<T>(string key, out T value) where T : Value
    {
        Value stored;
        if (Instance.m_values.TryGetValue(key, out stored) && stored is T typed)
        {
            value = typed;
            return true;
        }
        value = null;
        return false;
    }

    /// <summary>
    /// The dictionary stored under key, made (and journalled empty) when there is none.
    /// </summary>
    public static DictionaryValue GrabDictionary(string key)
    {
        DictionaryValue value;
        // A key holding some other kind of Value fails this test and is replaced by an empty
        // dictionary.
        if (!TryGetKeyValue(key, out value))
        {
            // Key is set before FinishBulk so the empty bulk command is journalled under this key.
            value = new DictionaryValue { Key = key };
            Instance.m_values[key] = value;
            value.FinishBulk();
        }
        return value;
    }

    /// <summary>
    /// The list stored under key, made (and journalled empty) when there is none.
    /// </summary>
    public static ListValue GrabList(string key)
    {
        ListValue value;
        if (!TryGetKeyValue(key, out value))
        {
            value = new ListValue { Key = key };
            Instance.m_values[key] = value;
            value.FinishBulk();
        }
        return value;
    }

    public static void SetList(string key, List<Value> items)
    {
        Instance.m_values[key] = new ListValue(items) { Key = key };
        // Journalled as one bulk command carrying every item.
        Journal(key, Command.List.BulkSet, items.ToArray());
    }

    public static void SetDictionary(string key, IEnumerable<KeyValuePair<string, Value>> items)
    {
        var dictionary = new DictionaryValue(items) { Key = key };
        Instance.m_values[key] = dictionary;
        dictionary.FinishBulk();
    }

    public static Dictionary<string, Value> GetKeySpace()
    {
        // Returns a new dictionary over the same Value objects. Adding or removing keys in it
        // doesn't touch the store, but changing a Value does.
        return new Dictionary<string, Value>(Instance.m_values);
    }

    /// <summary>
    /// Appends the commands journalled since the last flush to the stored file.
    /// </summary>
    public static void Flush()
    {
        var self = Instance;
        if (self.m_pending.Count == 0)
        {
            return;
        }
        Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
        // Pending commands are cleared only after the append succeeds, so a failed write keeps
        // them for the next Flush.
        File.AppendAllLines(FilePath, self.m_pending.Select(c => c.ToJsonString()));
        self.m_pending.Clear();
    }

    internal static void Journal(string key, string name, params Value[] arguments)
    {
        var self = Instance;
        // A null key is what keeps unkeyed lists and dictionaries out of the journal.
        if (key == null || self.m_replaying)
        {
            return;
        }
        // The entry layout is the command name, then the key, then each argument in order.
        var entry = new JsonArray { new Value(name).ToJson(), new Value(key).ToJson() };
        foreach (var argument in arguments)
        {
            entry.Add(argument.ToJson());
        }
        self.m_pending.Add(entry);
    }

    /// <summary>
    /// Writes every key as one command, so the file replays to what is in memory now.
    /// </summary>
    public void ExportToFile(string path)
    {
        var lines = new List<string>();
        foreach (var pair in m_values)
        {
            // A list or dictionary becomes one bulk command carrying its items, with a
            // dictionary's keys and values alternating. Any other value is one set command
            // carrying the value.
            string name = pair.Value is ListValue ? Command.List.BulkSet
                : pair.Value is DictionaryValue ? Command.Dictionary.BulkSet
                : Command.Single.Set;
            var entry = new JsonArray { new Value(name).ToJson(), new Value(pair.Key).ToJson() };
            if (pair.Value is ListValue list)
            {
                foreach (var item in list) entry.Add(item.ToJson());
            }
            else if (pair.Value is DictionaryValue dictionary)
            {
                foreach (var item in dictionary) { entry.Add(new Value(item.Key).ToJson()); entry.Add(item.Value.ToJson()); }
            }
            else
            {
                entry.Add(pair.Value.ToJson());
            }
            lines.Add(entry.ToJsonString());
        }
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllLines(path, lines);
        // Only an export to the store's own file makes the pending commands redundant; exporting
        // elsewhere keeps them for the next Flush.
        if (path == FilePath)
        {
            m_pending.Clear();
        }
    }

    void ReadFile(string path)
    {
        if (!File.Exists(path))
        {
            return;
        }
        var journal = new Journal();
        m_replaying = true;
        try
        {
            foreach (string line in File.ReadLines(path))
            {
                // Blank lines are skipped. A line that isn't JSON throws JsonException, which Load
                // answers by reading the backup.
                if (string.IsNullOrWhiteSpace(line))
                {
                    continue;
                }
                // Each line becomes a list of Values, name first, and the Journal applies it.
                var entry = JsonNode.Parse(line).AsArray().Select(Value.FromJson).ToList();
                journal.Apply(entry);
            }
        }
        finally
        {
            m_replaying = false;
        }
        // Replayed lists and dictionaries get their keys back here, so later changes to them are
        // journalled.
        foreach (var pair in m_values)
        {
            if (pair.Value is ListValue list) list.Key = pair.Key;
            if (pair.Value is DictionaryValue dictionary) dictionary.Key = pair.Key;
        }
    }
}
