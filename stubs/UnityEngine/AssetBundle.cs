// Stand-in for the Unity engine's AssetBundle: a bundle is JSON text, one entry per asset name
// holding that asset's fields (a TextAsset's text is its entry); LoadAsset makes the asset from them
// as Resources.Load does from a data file. Loading one from a missing file gives null, as Unity does
// (the localisation bundles ship as blank placeholders in player/StreamingAssets).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        private readonly Dictionary<string, string> m_assets = new Dictionary<string, string>();

        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path)) { Debug.LogError("Unable to open archive file: " + path); return null; }
            var bundle = FromBytes(File.ReadAllBytes(path)) ?? new AssetBundle();
            bundle.name = Path.GetFileName(path);
            return bundle;
        }

        /// <summary>The bundle in bytes, or null when they are not a bundle.</summary>
        internal static AssetBundle FromBytes(byte[] bytes)
        {
            JsonObject assets;
            try
            {
                assets = JsonNode.Parse(Encoding.UTF8.GetString(bytes)) as JsonObject;
            }
            catch (System.Text.Json.JsonException)
            {
                return null;
            }
            if (assets == null)
            {
                return null;
            }
            var bundle = new AssetBundle();
            foreach (var asset in assets)
            {
                bundle.m_assets[asset.Key] = asset.Value == null ? "{}" : asset.Value.ToJsonString();
            }
            return bundle;
        }

        public bool Contains(string name) { return m_assets.ContainsKey(name); }
        public string[] GetAllAssetNames() { return m_assets.Keys.ToArray(); }
        public Object LoadAsset(string name) { return LoadAsset<ScriptableObject>(name); }

        public T LoadAsset<T>(string name) where T : Object
        {
            string json;
            if (!m_assets.TryGetValue(name, out json))
            {
                return null;
            }
            if (typeof(T) == typeof(TextAsset))
            {
                return (T)(Object)new TextAsset(json) { name = name };
            }
            if (!typeof(ScriptableObject).IsAssignableFrom(typeof(T)))
            {
                return null;
            }
            var asset = ScriptableObject.CreateInstance(typeof(T));
            JsonUtility.FromJsonOverwrite(json, asset);
            asset.name = name;
            return (T)(Object)asset;
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            m_assets.Clear();
            m_destroyed = true;
        }
    }
}
