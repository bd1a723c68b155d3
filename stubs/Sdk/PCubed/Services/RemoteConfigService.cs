// Part of the PCubed backend client stand-in: asks the server stand-in which remote config
// resources it holds for the app's config version and downloads each resource's payload (an asset
// bundle).
using System;
using System.Collections;
using System.Collections.Generic;

namespace MelriLor.PCubed.Services
{
    public class RemoteConfigService
    {
        private static readonly TimeSpan s_refreshInterval = TimeSpan.FromHours(1);

        private readonly Dictionary<string, RemoteConfigResource> m_resources = new Dictionary<string, RemoteConfigResource>();
        private readonly PCubedManager m_manager;
        private DateTime m_lastRequestTime = DateTime.MinValue;

        internal RemoteConfigService(PCubedManager manager)
        {
            m_manager = manager;
        }

        public int AppVersionForConfigs { get; set; }

        /// <summary>
        /// Asks for the resource list unless one was fetched within the hour (or forceRefresh), then
        /// downloads the payloads; onUpdated is told whether all of that succeeded.
        /// </summary>
        public AsyncPCubedOperation<bool> RequestLatestConfig(bool forceRefresh, Action<bool> onUpdated)
        {
            if (!forceRefresh && DateTime.UtcNow - m_lastRequestTime < s_refreshInterval)
            {
                return DownloadConfigPayloads(onUpdated);
            }
            Error error;
            var answer = Backend.Post("config/latest", new Dictionary<string, object> { { "version", AppVersionForConfigs } }, null, out error);
            if (answer == null)
            {
                Tell(onUpdated, false);
                return new AsyncPCubedOperation<bool>(false, error);
            }
            m_lastRequestTime = DateTime.UtcNow;
            UnloadPayloads();
            m_resources.Clear();
            foreach (IDictionary<string, object> entry in (List<object>)answer["resources"])
            {
                var resource = new RemoteConfigResource((string)entry["name"], Backend.Url + (string)entry["url"]);
                m_resources[resource.Name] = resource;
            }
            return DownloadConfigPayloads(onUpdated);
        }

        /// <summary>
        /// Downloads the payload of each known resource that does not hold one.
        /// </summary>
        public AsyncPCubedOperation<bool> DownloadConfigPayloads(Action<bool> onUpdated)
        {
            bool success = true;
            foreach (var resource in m_resources.Values)
            {
                if (resource.PayloadLoadedState != RemoteConfigResource.PayloadState.Downloaded)
                {
                    resource.DownloadPayload();
                }
                success &= resource.PayloadLoadedState == RemoteConfigResource.PayloadState.Downloaded;
            }
            Tell(onUpdated, success);
            return new AsyncPCubedOperation<bool>(success, success ? Error.None : Error.NetworkError);
        }

        /// <summary>
        /// Listeners hear of an update on the next frame, as the backend's answer would reach them.
        /// </summary>
        void Tell(Action<bool> onUpdated, bool success)
        {
            if (onUpdated != null)
            {
                m_manager.StartCoroutine(TellNextFrame(onUpdated, success));
            }
        }

        static IEnumerator TellNextFrame(Action<bool> onUpdated, bool success)
        {
            yield return null;
            onUpdated(success);
        }

        public RemoteConfigResource GetResource(string name)
        {
            RemoteConfigResource resource;
            return m_resources.TryGetValue(name, out resource) ? resource : null;
        }

        public void UnloadPayloads()
        {
            foreach (var resource in m_resources.Values)
            {
                resource.UnloadPayload();
            }
        }
    }
}
