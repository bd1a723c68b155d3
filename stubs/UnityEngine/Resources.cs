// Stand-in for the Unity engine's Resources folder and assets: Resources.Load reads
// <output>/Resources/<path>.json into a ScriptableObject (fields as JsonUtility reads them) or any
// file there into a TextAsset; art loads as a blank placeholder of its type.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly Dictionary<(string, Type), Object> s_cache = new Dictionary<(string, Type), Object>();

        /// <summary>The Resources folder; the game's build copies src/Resources beside the program.</summary>
        public static string Root { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static Object Load(string path, Type type)
        {
            Object cached;
            if (s_cache.TryGetValue((path, type), out cached) && cached) return cached;
            string file = FindFile(path);
            Object asset = null;
            if (file != null)
            {
                if (type == typeof(Object) && file.EndsWith(".json")) type = ScriptType(file) ?? type;
                if (type == typeof(TextAsset) || (type == typeof(Object) && !file.EndsWith(".json")))
                    asset = new TextAsset(File.ReadAllText(file)) { bytes = File.ReadAllBytes(file) };
                else if (typeof(ScriptableObject).IsAssignableFrom(type))
                {
                    var so = ScriptableObject.CreateInstance(type);
                    JsonUtility.FromJsonOverwrite(File.ReadAllText(file), so);
                    asset = so;
                }
                else if (type == typeof(Object))
                    asset = new TextAsset(File.ReadAllText(file));
                else if (!typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject))
                    asset = (Object)Activator.CreateInstance(type, true);
            }
            if (asset != null) { asset.name = Path.GetFileName(path); s_cache[(path, type)] = asset; }
            return asset;
        }

        /// <summary>The ScriptableObject type a JSON asset names in "m_Script", as Unity's asset files name their script.</summary>
        static Type ScriptType(string file)
        {
            var script = (System.Text.Json.Nodes.JsonNode.Parse(File.ReadAllText(file)) as System.Text.Json.Nodes.JsonObject)?["m_Script"];
            var type = script == null ? null : JsonUtility.FindType((string)script);
            return type != null && typeof(ScriptableObject).IsAssignableFrom(type) ? type : null;
        }

        static string FindFile(string path)
        {
            string baseName = Path.Combine(Root, path);
            if (File.Exists(baseName + ".json")) return baseName + ".json";
            string dir = Path.GetDirectoryName(baseName);
            if (!Directory.Exists(dir)) return null;
            foreach (var f in Directory.GetFiles(dir, Path.GetFileName(baseName) + ".*")) return f;
            return null;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            var list = new List<T>();
            string dir = Path.Combine(Root, path);
            if (Directory.Exists(dir))
                foreach (var f in Directory.GetFiles(dir))
                {
                    var asset = Load(Path.Combine(path, Path.GetFileNameWithoutExtension(f)), typeof(T)) as T;
                    if (asset != null) list.Add(asset);
                }
            return list.ToArray();
        }

        public static void UnloadAsset(Object asset)
        {
            foreach (var pair in new List<KeyValuePair<(string, Type), Object>>(s_cache))
                if (ReferenceEquals(pair.Value, asset)) s_cache.Remove(pair.Key);
        }

        /// <summary>
        /// The operation is already done when it is returned, and nothing is unloaded, unlike
        /// Unity's asynchronous unload.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); op.Complete(); return op; }

        internal static void ClearCache() { s_cache.Clear(); }
    }

    public class TextAsset : Object
    {
        private readonly string m_text;
        public TextAsset() : this("") { }
        public TextAsset(string text) { m_text = text; bytes = System.Text.Encoding.UTF8.GetBytes(text); }
        public string text { get { return m_text; } }
        public byte[] bytes { get; internal set; }
        public override string ToString() { return m_text; }
    }

    /// <summary>PlayerPrefs kept in a JSON file under Application.persistentDataPath.</summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, string> s_values;
        private static string s_path;

        static Dictionary<string, string> Values
        {
            get
            {
                string path = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
                if (s_values == null || s_path != path)
                {
                    s_path = path;
                    s_values = File.Exists(path)
                        ? System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path))
                        : new Dictionary<string, string>();
                }
                return s_values;
            }
        }

        public static void SetInt(string key, int value) { Values[key] = value.ToString(System.Globalization.CultureInfo.InvariantCulture); }
        public static void SetFloat(string key, float value) { Values[key] = value.ToString("R", System.Globalization.CultureInfo.InvariantCulture); }
        public static void SetString(string key, string value) { Values[key] = value; }
        public static int GetInt(string key, int defaultValue = 0)
        {
            string v; int i;
            // Every value is stored as a string, so a "5" set with SetString reads back as 5 here.
            // Unity keeps int, float and string keys apart and returns the default on a type
            // mismatch.
            return Values.TryGetValue(key, out v) && int.TryParse(v, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out i) ? i : defaultValue;
        }
        public static float GetFloat(string key, float defaultValue = 0f)
        {
            string v; float f;
            return Values.TryGetValue(key, out v) && float.TryParse(v, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out f) ? f : defaultValue;
        }
        public static string GetString(string key, string defaultValue = "") { string v; return Values.TryGetValue(key, out v) ? v : defaultValue; }
        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { Values.Remove(key); }
        public static void DeleteAll() { Values.Clear(); }
        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            // Values are written as a JSON file in persistentDataPath, unlike Unity's per-platform
            // stores such as the registry or a plist.
            File.WriteAllText(Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"), System.Text.Json.JsonSerializer.Serialize(Values));
        }
        /// <summary>Forgets what is in memory, so the next read comes from the file.</summary>
        public static void Reload() { s_values = null; }
    }
}
