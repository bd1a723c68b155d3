namespace MelriLor.Localisation
{
    using UnityEngine;

    /// <summary>
    /// A serialized reference to an asset by name inside the language's asset bundle; Init hands it
    /// the bundle that is open for the current language. No bundle gives null loads.
    /// </summary>
    [System.Serializable]
    public class AssetBundleAsset : IResource
    {
        [SerializeField]
        private string m_assetName;

        private AssetBundle m_assetBundle;

        public bool IsValid()
        {
            return !string.IsNullOrEmpty(m_assetName);
        }

        public void Init(AssetBundle assetBundle)
        {
            m_assetBundle = assetBundle;
        }

        public T LoadAsset<T>() where T : Object
        {
            return LoadAsset<T>(m_assetName);
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            return m_assetBundle != null ? m_assetBundle.LoadAsset<T>(name) : null;
        }
    }
}
