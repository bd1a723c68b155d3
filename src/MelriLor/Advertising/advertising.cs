using System;
using MelriLor.Advertising.Api;
using MelriLor.Core.Collections;
using MelriLor.Core.Settings;
using UnityEngine;

#if UNITY_WEBPLAYER && !UNITY_EDITOR
using MelriLor.Core.Extensions;
using UnityEngine.Web;
#endif

namespace MelriLor.Advertising
{
    [Serializable]
    public class SinglePlatformCollection_Providers : SinglePlatformCollection<AdvertisingProvider>{}
    [Serializable]
    public class PlatformSpecificCollection_Providers : PlatformSpecificCollection<SinglePlatformCollection_Providers, AdvertisingProvider>{}

	//Developers can set these values to constantly test ads, they should not try to find the settings object
	//You shouldn't ever ship a build with these values enabled
    public class AdvertisingDebugSettings : ScriptableObject
    {
        public bool EnableBannersImmediately;
        public bool EnableInterstitialsImmediately;
        public bool EnableVideosImmediately;
        public bool EnableKiipImmediately;
        public bool EnableUnlimitedVideos;
        public bool EnableDebugFyberSettings;
        public bool DisableBanners;
        public bool DisableInterstitials;
        public bool DisableVideos;

        [ConfigValueMetaData("Default", "")]
        [ConfigValueMetaData("iAd", "PHONE_BANNER_IAD_AD_UNIT_ID")]
        [ConfigValueMetaData("HTML", "PHONE_BANNER_HTML_AD_UNIT_ID")]
        [ConfigValueMetaData("Admob", "PHONE_BANNER_ADMOB_AD_UNIT_ID")]
        [ConfigValueMetaData("MRAID", "PHONE_BANNER_MRAID_AD_UNIT_ID")]
        [ConfigValueMetaData("Millenial", "PHONE_BANNER_MILLENIAL_AD_UNIT_ID")]
        public string PhoneBannerAd;

        [ConfigValueMetaData("Default", "")]
        [ConfigValueMetaData("iAd", "TABLET_BANNER_IAD_AD_UNIT_ID")]
        [ConfigValueMetaData("MRAID", "TABLET_BANNER_MRAID_AD_UNIT_ID")]
        [ConfigValueMetaData("HTML", "TABLET_BANNER_HTML_AD_UNIT_ID")]
        [ConfigValueMetaData("Admob", "TABLET_BANNER_ADMOB_AD_UNIT_ID")]
        [ConfigValueMetaData("Millenial", "TABLET_BANNER_MILLENIAL_AD_UNIT_ID")]
        public string TabletBannerAd;

        [ConfigValueMetaData("Default", "")]
        [ConfigValueMetaData("Chartboost", "PHONE_INTERSTITIAL_CHARTBOOST_AD_UNIT_ID")]
        [ConfigValueMetaData("Playhaven", "PHONE_INTERSTITIAL_PLAYHAVEN_AD_UNIT_ID")]
        [ConfigValueMetaData("HTML", "PHONE_INTERSTITIAL_HTML_AD_UNIT_ID")]
        [ConfigValueMetaData("Admob", "PHONE_INTERSTITIAL_ADMOB_AD_UNIT_ID")]
        [ConfigValueMetaData("Millenial", "PHONE_INTERSTITIAL_MILLENIAL_AD_UNIT_ID")]
        [ConfigValueMetaData("MRAID", "PHONE_INTERSTITIAL_MRAID_AD_UNIT_ID")]
        public string PhoneInterstitialAd;

        [ConfigValueMetaData("Default", "")]
        [ConfigValueMetaData("Chartboost", "TABLET_INTERSTITIAL_CHARTBOOST_AD_UNIT_ID")]
        [ConfigValueMetaData("HTML", "TABLET_INTERSTITIAL_HTML_AD_UNIT_ID")]
        [ConfigValueMetaData("Playhaven", "TABLET_INTERSTITIAL_PLAYHAVEN_AD_UNIT_ID")]
        [ConfigValueMetaData("Admob", "TABLET_INTERSTITIAL_ADMOB_AD_UNIT_ID")]
        [ConfigValueMetaData("Millenial", "TABLET_INTERSTITIAL_MILLENIAL_AD_UNIT_ID")]
        [ConfigValueMetaData("MRAID", "TABLET_INTERSTITIAL_MRAID_AD_UNIT_ID")]
        public string TabletInterstitialAd;
    }

    public abstract class AdvertisingProvider : ScriptableObject
    {
        public abstract event Action InterstitialReady;
        public abstract event Action VideoReady;
        public abstract event Action VideoClosed;
        public abstract event Action<string, string, int> RewardedVideoRewarded;

        public abstract void StartSession();
        public abstract void EndSession();
        public abstract string GetVersion();
        public virtual bool IsAvailable() { return true; }
        public abstract Banner GetBanner(Banner.AdPosition position, string placementId);
        public abstract CacheAdResponse CacheInterstitial(string placementId);
        public abstract Interstitial GetInterstitial();
        public abstract bool CanRequestVideos();
        public abstract CacheAdResponse CacheVideo(string placementId);
        public abstract Video GetVideo(string placementId);
        public abstract void SetUserId(string userId);
    }

    public class Interstitial
    {
        public enum AdState
        {
            Invalid,
            Loading,
            Ready,
            Showing,
            Shown,
            Finished
        }

        private AdState m_state;

        public Interstitial()
        {
            State = AdState.Invalid;
        }

        public AdState State
        {
            get { return m_state; }
            set
            {
                m_state = value;
                OnStateChanged();
            }
        }

        public string PlacementId { get; protected set; }
        public string Provider { get; protected set; }
        public string Error { get; protected set; }
        public bool Clicked { get; protected set; }
        public bool TestAd { get; protected set; }

        public event Action<Interstitial> Finished;

        public virtual bool Show() { return false; }

        public virtual void OnClicked()
        {
            Clicked = true;
        }

        public virtual void Destroy(){}

        private void OnStateChanged()
        {
            switch (State)
            {
                case AdState.Finished:
                {
                    if (Finished != null)
                        Finished(this);

                    break;
                }
            }
        }
    }
}
