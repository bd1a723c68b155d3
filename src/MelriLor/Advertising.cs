using System;
using System.Collections.Generic;

namespace MelriLor.Advertising
{
    /// <summary>
    /// The game's way to the ad providers set up for the platform it runs on: videos are asked
    /// of the providers in order, and their VideoClosed is passed on.
    /// </summary>
    public static class Advertising
    {
        private static readonly List<AdvertisingProvider> s_providers = new List<AdvertisingProvider>();

        public static event Action VideoClosed;

        /// <summary>
        /// Starts a session on each available provider of the current platform, replacing any
        /// providers set up before.
        /// </summary>
        public static void Initialise(PlatformSpecificCollection_Providers providers)
        {
            foreach (var provider in s_providers)
            {
                provider.VideoClosed -= OnVideoClosed;
                provider.EndSession();
            }
            s_providers.Clear();

            foreach (var provider in providers.Current)
            {
                if (provider != null && provider.IsAvailable())
                {
                    provider.VideoClosed += OnVideoClosed;
                    provider.StartSession();
                    s_providers.Add(provider);
                    DKCLog.Log("Advertising | Provider {0} {1}", provider.GetType().Name, provider.GetVersion());
                }
            }
        }

        public static bool CanRequestVideos()
        {
            foreach (var provider in s_providers)
            {
                if (provider.CanRequestVideos())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Asks the first provider that can request videos to cache one.
        /// </summary>
        public static CacheAdResponse CacheVideo(string placementId)
        {
            foreach (var provider in s_providers)
            {
                if (provider.CanRequestVideos())
                {
                    return provider.CacheVideo(placementId);
                }
            }
            return CacheAdResponse.NotSupported;
        }

        /// <summary>
        /// The first video a provider holds for the placement; null when none has one.
        /// </summary>
        public static Video GetVideo(string placementId)
        {
            foreach (var provider in s_providers)
            {
                Video video = provider.GetVideo(placementId);
                if (video != null)
                {
                    return video;
                }
            }
            return null;
        }

        private static void OnVideoClosed()
        {
            if (VideoClosed != null)
            {
                VideoClosed();
            }
        }
    }
}
