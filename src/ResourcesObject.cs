using System.Linq;
using MelriLor.Localisation;
using UnityEngine;

/// <summary>
/// A serialized reference to an asset in the Resources folder, by path, loaded only when asked
/// for so that the asset stays out of memory until then.
/// </summary>
[System.Serializable]
public class ResourcesObject : IResource
{
    [SerializeField]
    private string m_path;

    public bool IsValid()
    {
        return !string.IsNullOrEmpty(m_path);
    }

    /// <summary>
    /// Null when the path is empty or holds no asset of that type; with logMissing that case is
    /// logged against the context object.
    /// </summary>
    public T LoadAs<T>(bool logMissing = false, Object context = null) where T : Object
    {
        T asset = IsValid() ? Resources.Load<T>(m_path) : null;
        if (asset == null && logMissing)
        {
            Debug.LogWarning($"No {typeof(T).Name} at Resources/{m_path}", context);
        }
        return asset;
    }

    public T LoadAsset<T>() where T : Object
    {
        return LoadAs<T>();
    }

    public T LoadAsset<T>(string name) where T : Object
    {
        return IsValid() ? Resources.LoadAll<T>(m_path).FirstOrDefault(a => a.name == name) : null;
    }
}
