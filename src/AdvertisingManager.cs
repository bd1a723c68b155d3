/*
 * Picks from the restriction settings whether rewarded videos are shown, skipped or replaced by
 * instant rewards, and plays a video on request. Initialise sets that mode, hooks the VideoCacher,
 * the video-closed event and internet changes, then asks for a video. VideoCacher reports back
 * through OnVideoCachingCompleted, which stores the video and raises OnVideoAvailabilityChanged.
 * WatchVideoRoutine, run as a coroutine, plays the stored video on a darkened, muted screen, waits
 * for it to close and for the award, raises the completion events on success, drops the video and
 * requests the next one. Shutdown undoes the subscriptions made in Initialise.
 */
using MelriLor.Advertising;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AdvertisingManager : MonoBehaviour, IInitialised
{
    //========================================================
    public enum VideoAvailability {

        /// <summary>
        /// Default value, held until the first SetState call.
        /// </summary>
        NONE        = 0x00,
        FetchingVideo   = 0x01,
        NoVideos        = 0x02,
        VideoReady      = 0x03,
    }

    public enum AdvertisingMode
    {
        NoVideosAndNoRewards    = 0x00,
        RewardsRequireVideos    = 0x01,
        ImmediateRewards        = 0x02,
    }


    //========================================================
    private const float VIDEO_TIMEOUT_TIME  = 5.0f;
    private const float VIDEO_REWARD_TIMEOUT    = 3.0f;


    //========================================================
    public event Action<VideoAvailability> OnVideoAvailabilityChanged;
    public event Action OnVideoCompleted;
    public event Action OnPostVideoCompleted;


    //========================================================
    private VideoCacher     m_videoCacher;
    private Video       m_cachedVideo;
    private bool        m_hasWatchedVideo;

    private VideoAvailability   m_videoAvailability;
    private bool        m_playing;
    private bool        m_waitingForVideoClosed;

    /// <summary>
    /// Stays at this value if Initialise finds no restrictions.
    /// </summary>
    private AdvertisingMode m_advertisingMode   = AdvertisingMode.RewardsRequireVideos;


    //========================================================
    public bool IsEntitledToReward
    {
        get { return m_hasWatchedVideo; }
    }

    public Video CachedVideo
    {
        get { return m_cachedVideo; }
    }

    public VideoAvailability CurrentVideoAvailability
    {
        get { return m_videoAvailability; }
    }

    public bool IsPlaying
    {
        get { return m_playing; }
    }

    public AdvertisingMode Mode
    {
        get { return m_advertisingMode; }
    }


    //========================================================
    public void Initialise()
    {
        // Reuses a VideoCacher already on this object and adds one only if none exists.
        m_videoCacher = gameObject.GetComponent<VideoCacher>();

        if (m_videoCacher == null)
        {
            m_videoCacher = gameObject.AddComponent<VideoCacher>();
        }

        m_videoCacher.OnVideoCachingStateChanged    += OnVideoCachingCompleted;

        Advertising.VideoClosed += OnVideoClosed;

        ManagerCollection.Get<OnlineServiceManager>().OnInternetStateChanged    += OnInternetConnectivityChanged;

        RestrictionsManager restrictionsManager = 
            ManagerCollection.Get<RestrictionsManager>();

        // EnableIncentives off gives NoVideosAndNoRewards; on with ReplaceIVIWithPremiumCurrency
        // gives ImmediateRewards; on without it gives RewardsRequireVideos.
        if (restrictionsManager != null && restrictionsManager.Restrictions != null)
        {
            if (restrictionsManager.Restrictions.EnableIncentives)
            {
                if (restrictionsManager.Restrictions.ReplaceIVIWithPremiumCurrency)
                {
                    m_advertisingMode = AdvertisingMode.ImmediateRewards;
                }
                else
                {
                    m_advertisingMode = AdvertisingMode.RewardsRequireVideos;
                }
            }
            else
            {
                m_advertisingMode = AdvertisingMode.NoVideosAndNoRewards;
            }
        }

        // Runs after the mode is set, because CacheVideo branches on it.
        CacheVideo();
    }

    public void Shutdown()
    {
        // Initialise must have run first, since this uses m_videoCacher.
        m_videoCacher.OnVideoCachingStateChanged    -= OnVideoCachingCompleted;

        Advertising.VideoClosed -= OnVideoClosed;

        ManagerCollection.Get<OnlineServiceManager>().OnInternetStateChanged    -= OnInternetConnectivityChanged;
    }

    private void OnInternetConnectivityChanged(bool connected)
    {
        if( connected )
        {
            // Passing true makes VideoCacher stop any running caching routine and start again, but
            // only if no video is held.
            CacheVideo( true );
        }
    }

    public void CacheVideo(bool refreshCaching = false)
    {
        //Always report that there are no videos if we are not showing them (no rewards)... as if there were no videos.
        if(m_advertisingMode == AdvertisingMode.NoVideosAndNoRewards)
        {
            OnVideoCachingCompleted( VideoCacher.VideoCachingState.NoVideos );
            return;
        }

        if (m_advertisingMode == AdvertisingMode.ImmediateRewards)
        {
            // Reports a video as ready without fetching, so IsVideoReady is true even though
            // m_cachedVideo may be null.
            OnVideoCachingCompleted( VideoCacher.VideoCachingState.VideoReady );
            return;
        }

        // With a video already held nothing happens and the availability stays as it is.
        if(m_cachedVideo == null)
        {
            SetState(VideoAvailability.FetchingVideo);

            m_videoCacher.CacheVideo("DefaultRewardedVideo", refreshCaching);
        }
    }

    public bool IsVideoReady()
    {
        return (m_videoAvailability == VideoAvailability.VideoReady);
    }

    public IEnumerator WatchVideoRoutine()
    {
        // Reset first, so a failed or skipped watch leaves IsEntitledToReward false.
        m_hasWatchedVideo   = false;

        if(m_advertisingMode == AdvertisingMode.ImmediateRewards)
        {
            // Just show the user the 'reward' instantly and perform all the relevant callbacks for a successful video.
            m_hasWatchedVideo = true;

            if (OnVideoCompleted != null)
            {
                OnVideoCompleted();
            }

            if (OnPostVideoCompleted != null)
            {
                OnPostVideoCompleted();
            }

            // m_playing is never set on this path.
            m_cachedVideo   = null;

            yield break;
        }

        // Exits without touching m_playing, the screen or the audio.
        if (m_videoAvailability != VideoAvailability.VideoReady)
        {
            DKCLog.Warning("Tried to watch video but there is no video ready");
            yield break;
        }


        // Track whether the video has been played or not.
        {
            m_playing   = true;

            // Real time is used, so the timeouts run even when the game's time scale is changed.
            float   startVideoTime  = Time.realtimeSinceStartup;

            // Start waiting for the video to be closed before we show it - just to make sure it is quick.
            m_waitingForVideoClosed = true;

            ManagerCollection.Get<FullScreenDarkenator>().ShowDarkenator(DarkenatorFlag.AdvertisingManager);
            ManagerCollection.Get<FullScreenDarkenator>().ShowSpinner(DarkenatorFlag.AdvertisingManager);

            MuteAudio(true);

            // The wait that follows ends when OnVideoClosed clears m_waitingForVideoClosed, when
            // the state becomes Undefined, or when more than 5 seconds have passed and the video
            // has still not reached Displaying. A video that is displaying is waited on until it
            // closes, with no limit.
            m_cachedVideo.Show();


            // Wait until the current ad is closed or the timeout expires.
            yield return new WaitUntil(delegate() { return( m_waitingForVideoClosed == false || m_cachedVideo.State == MelriLor.Advertising.Video.AdState.Undefined || Time.realtimeSinceStartup - startVideoTime > VIDEO_TIMEOUT_TIME && m_cachedVideo.State < MelriLor.Advertising.Video.AdState.Displaying); } );

            DKCLog.Log("AdvertisingManager | VideoState post video closing: {0}, TimedOut: {1}/{2}", m_cachedVideo.State, Time.realtimeSinceStartup - startVideoTime, VIDEO_TIMEOUT_TIME);

            // Audio and the darkenator are restored before the reward wait, so the player is not
            // held on a dark screen.
            MuteAudio(false);


            ManagerCollection.Get<FullScreenDarkenator>().HideSpinner(DarkenatorFlag.AdvertisingManager);
            ManagerCollection.Get<FullScreenDarkenator>().HideDarkenator(DarkenatorFlag.AdvertisingManager);


            // This is for reward videos and we should wait to see if the user was rewarded within a small period of time.
            float   timeWaitingForReward    = Time.realtimeSinceStartup;

            // The award can arrive after the video closes; if it was watched to the end but not
            // yet awarded, waits up to 3 seconds for it.
            if(m_cachedVideo.State >= MelriLor.Advertising.Video.AdState.CompletedWatching && !m_cachedVideo.AwardUser)
            {
                yield return new WaitUntil(delegate() { return (m_cachedVideo.AwardUser || Time.realtimeSinceStartup - timeWaitingForReward > VIDEO_REWARD_TIMEOUT ); } );
            }

            DKCLog.Log("AdvertisingManager | VideoState post waiting for reward: {0}, Award: {1}, TimedOut: {2}/{3}", m_cachedVideo.State, m_cachedVideo.AwardUser, Time.realtimeSinceStartup - timeWaitingForReward, VIDEO_REWARD_TIMEOUT);
        }

        // Both branches drop the video, and CacheVideo below fetches the next one.
        switch (m_cachedVideo.AwardUser)
        {
            // Not awarded: drops the video without raising any event.
            case false:
                m_hasWatchedVideo   = false;
                m_cachedVideo       = null;
                break;

            case true:
                {
                    // The events fire before m_hasWatchedVideo is set, so listeners read
                    // IsEntitledToReward as false here, unlike the ImmediateRewards path.
                    if (OnVideoCompleted != null)
                    {
                        OnVideoCompleted();
                    }

                    if( OnPostVideoCompleted != null )
                    {
                        OnPostVideoCompleted();
                    }
                    m_hasWatchedVideo   = true;
                    m_cachedVideo       = null;
                }
                break;

        }

        // m_cachedVideo is null by now, so this starts fetching the next video.
        CacheVideo();

        // Cleared last, so IsPlaying stays true until the next fetch has been requested.
        m_playing   = false;
    }

    private void OnVideoCachingCompleted(VideoCacher.VideoCachingState videoCacheState)
    {
        if(videoCacheState == VideoCacher.VideoCachingState.VideoReady )
        {
            // Takes the video that VideoCacher found; any other state clears it.
            m_cachedVideo   = m_videoCacher.CachedVideo;
            
            SetState(VideoAvailability.VideoReady);
        }
        else
        {
            m_cachedVideo   = null;

            SetState(VideoAvailability.NoVideos);
        }
    }

    private void SetState(VideoAvailability videoAvailability)
    {
        m_videoAvailability = videoAvailability;

        // Raised on every call, even when the value has not changed.
        if (OnVideoAvailabilityChanged != null)
        {
            OnVideoAvailabilityChanged(m_videoAvailability);
        }
    }

    private void OnVideoClosed()
    {
        m_waitingForVideoClosed = false;
    }

    private void MuteAudio(bool mute)
    {
        AudioListener.pause     = mute;
        // Pauses listeners and also zeroes the volume; unmuting sets the volume to 1 whatever it
        // was before.
        AudioListener.volume    = (mute == true) ? 0.0f : 1.0f;
    }
}
