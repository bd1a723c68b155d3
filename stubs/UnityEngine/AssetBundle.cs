// Stand-in for the Unity engine's AssetBundle: no bundle is written, so loading one from a file
// that is missing gives null, as Unity does; a file that exists opens as an empty bundle.
using System.IO;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path)) { Debug.LogError("Unable to open archive file: " + path); return null; }
            return new AssetBundle { name = Path.GetFileName(path) };
        }
        /// <summary>The bundle is empty: every asset is missing.</summary>
        public T LoadAsset<T>(string name) where T : Object { return null; }
        public void Unload(bool unloadAllLoadedObjects) { m_destroyed = true; }
    }
}
