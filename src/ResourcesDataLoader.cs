using UnityEngine;

/// <summary>
/// The IDataLoader App hands out: reads each table from the Resources folder.
/// </summary>
public class ResourcesDataLoader : IDataLoader
{
    public T Load<T>(string path) where T : ScriptableObject
    {
        T data = Resources.Load<T>(path);
        if (data == null)
        {
            DKCLog.Warning("No data at Resources/" + path);
        }
        return data;
    }

    public void Load<T>(string path, ref T target) where T : ScriptableObject
    {
        target = Load<T>(path);
    }
}
