// Part of the PCubed backend client stand-in: one remote config resource and its downloaded payload.
using UnityEngine.Networking;

namespace MelriLor.PCubed.Services
{
    public class RemoteConfigResource
    {
        public enum PayloadState
        {
            NotLoaded,
            Downloaded,
            Failed
        }

        private readonly string m_url;

        internal RemoteConfigResource(string name, string url)
        {
            Name = name;
            m_url = url;
        }

        public string Name { get; private set; }
        public UnityWebRequest Payload { get; private set; }
        public PayloadState PayloadLoadedState { get; private set; }

        internal void DownloadPayload()
        {
            Payload = new UnityWebRequest(m_url) { downloadHandler = new DownloadHandlerAssetBundle(m_url, 0) };
            Payload.SendWebRequest();
            PayloadLoadedState = Payload.error == null ? PayloadState.Downloaded : PayloadState.Failed;
        }

        public void UnloadPayload()
        {
            if (Payload != null)
            {
                Payload.Dispose();
                Payload = null;
            }
            PayloadLoadedState = PayloadState.NotLoaded;
        }
    }
}
