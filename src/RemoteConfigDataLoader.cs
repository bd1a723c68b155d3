using UnityEngine;

/// <summary>
/// Loads each data table from the backend's remote config when it holds a resource of that table's
/// name (an asset bundle with the table as an asset of the same name), else from Resources.
/// </summary>
public class RemoteConfigDataLoader : IDataLoader
{
    private readonly RemoteConfigManager m_remoteConfigManager;
    private readonly ResourcesDataLoader m_resourcesLoader = new ResourcesDataLoader();

    public RemoteConfigDataLoader(RemoteConfigManager remoteConfigManager)
    {
        m_remoteConfigManager = remoteConfigManager;
    }

    public T Load<T>(string path) where T : ScriptableObject
    {
        string name = System.IO.Path.GetFileName(path);
        AssetBundle bundle = m_remoteConfigManager.GetRemoteAssetAndUnloadResource(name);
        if (bundle != null)
        {
            T asset = bundle.LoadAsset<T>(name);
            bundle.Unload(false);
            if (asset != null)
            {
                DKCLog.Log("RemoteConfigLoading | {0} from remote config", name);
                return asset;
            }
        }
        return m_resourcesLoader.Load<T>(path);
    }

    public void Load<T>(string path, ref T target) where T : ScriptableObject
    {
        target = Load<T>(path);
    }
}
