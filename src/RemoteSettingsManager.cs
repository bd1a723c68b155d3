/*
 * Loads the RemoteSettings asset from Data/RemoteSettings and exposes it.
 */
using UnityEngine;

public class RemoteSettingsManager : MonoBehaviour, IDataLoadable
{
    private RemoteSettings m_remoteSettings;

    public RemoteSettings RemoteSettings {
        get {
            // If nothing was loaded, an instance is created on first access, so callers get the
            // PlatformSettings field defaults.
            if(m_remoteSettings == null)
            {
                m_remoteSettings = new RemoteSettings();
            }
            return m_remoteSettings;
        }
    }

    public void LoadData(IDataLoader loader)
    {
        loader.Load<RemoteSettings>("Data/RemoteSettings", ref m_remoteSettings);
    }
}
