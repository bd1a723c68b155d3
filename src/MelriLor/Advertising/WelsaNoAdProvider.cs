/*
 * Advertising provider that supports no ads: it never returns banners, interstitials or videos,
 * every cache request reports NotSupported, and CanRequestVideos is false. It still raises its
 * ready events at once, VideoReady when a session starts and InterstitialReady on each
 * interstitial cache request, so listeners waiting on those events go on. A private handler maps a
 * rewarded-video result onto the tracked video list. It updates the video's state, pays out the
 * reward and raises VideoClosed.
 */
namespace MelriLor.Advertising
{
    using System;
    using MelriLor.Core;
    using System.Collections.Generic;

    public class WelsaNoAdProvider : AdvertisingProvider
    {

        /// <summary>
        /// Videos waiting for a rewarded-video result. An entry leaves the list when an error
        /// invalidates it or when a result matches it.
        /// </summary>
        private List<MySDKVideo> m_activeVideos = new List<MySDKVideo>();

        public override void StartSession()
        {
            // The event fires only if a listener is subscribed. Because it fires inside
            // StartSession, its handlers run before StartSession returns.
            if ( VideoReady != null )
            {
                this.VideoReady();
            }
        }

        public override void EndSession()
        {
            
        }

        public override string GetVersion()
        {
            return "3.0.0";
        }

        public override Banner GetBanner(Banner.AdPosition position, string placementId = null)
        {
            return null;
        }

        public override CacheAdResponse CacheInterstitial(string placementId = null)
        {
            CacheAdResponse response = CacheAdResponse.NotSupported;            
            

            // The ready event fires even though the response returned is NotSupported.
            if ( this.InterstitialReady != null )
            {
                this.InterstitialReady();
            }

            return response;
        }

        public override Interstitial GetInterstitial()
        {          
            return null;
        }

        public override bool CanRequestVideos()
        {
            return false;
        }

        public override CacheAdResponse CacheVideo(string placementId = null)
        {
            return CacheAdResponse.NotSupported;            
        }

        public override Video GetVideo(string placementId = null)
        {
            return null;
        }

        public override void SetUserId(string userId)
        {
            
        }

        public override event Action InterstitialReady;
        public override event Action VideoReady;
        public override event Action VideoClosed;
        public override event Action<string, string, Int32> RewardedVideoRewarded;

        private class MySDKVideo : Video
        {
            public override bool Show()
            {
                return false;
            }
        }

        private void HandleRewardedVideoComplete(MySDKAdSystemRewardedResult result)
        {
            // An error invalidates every tracked video and empties the list, so the matching loop
            // below finds nothing and only VideoClosed is raised.
            if ( result.triggeredevent == "onError" )
            {
                for ( int i = 0; i < m_activeVideos.Count; i++ )
                {
                    MySDKVideo video = m_activeVideos[i];
                    video.State = Video.AdState.Invalid;
                }

                m_activeVideos.Clear();
            }

            for ( int i = 0; i < m_activeVideos.Count; i++ )
            {
                MySDKVideo video = m_activeVideos[i];

                // Only the first reward's type is matched; for rewards [{type "coins", amount 50}]
                // the first video whose PlacementId is "coins" is the one updated.
                if ( result.rewards != null && result.rewards.Count > 0 && video.PlacementId == result.rewards[0].type )
                {
                    video.State = Video.AdState.Shown;

                    // Any other event leaves the matched video Shown, with no reward paid.
                    if ( result.triggeredevent == "onComplete" )
                    {
                        video.Skipped( false );
                        video.State = Video.AdState.Finished;

                        if ( this.RewardedVideoRewarded != null )
                        {
                            this.RewardedVideoRewarded( video.PlacementId, result.rewards[0].type, result.rewards[0].amount );
                        }
                    }

                    // Removing the video and breaking at once means at most one video changes per
                    // result, and the index shift never disturbs the loop.
                    m_activeVideos.RemoveAt( i );
                    break;
                }
            }

            // Raised for every result, including errors and rewards that match no video.
            if (this.VideoClosed != null)
            {
                this.VideoClosed();
            }
        }
    }

}
