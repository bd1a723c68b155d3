using UnityEngine;

/// <summary>
/// Loads a data table by its Resources path.
/// </summary>
public interface IDataLoader
{
    T Load<T>(string path) where T : ScriptableObject;
    void Load<T>(string path, ref T target) where T : ScriptableObject;
}
