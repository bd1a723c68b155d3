using MelriLor.Advertising;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs at most one caching coroutine and reports its result through OnVideoCachingStateChanged.
/// </summary>
public class VideoCacher : MonoBehaviour
{
    //========================================================
    public enum VideoCachingState
    {
        NoVideos    = 0x00,
        VideoReady  = 0x01,
    }


    //========================================================
    private const int   CACHE_MAX_ATTEMPTS  = 5;
    private const float CACHE_ATTEMPT_COOLDOWN  = 5.0f;
    private const float CACHING_TIMEOUT     = 15.0f;


    //========================================================
    public event Action<VideoCachingState> OnVideoCachingStateChanged;


    //========================================================
    private Coroutine   m_cachingRoutine;
    private Video   m_cachedVideo;


    //========================================================
    public Video CachedVideo
    {
        get { return m_cachedVideo; }
    }


    //========================================================
    public bool CacheVideo( string placementId, bool refreshRoutine = false)
    {
        DKCLog.Log("VideoCacher | CacheVideo | placementId: {0}, refreshRoutine: {1}", placementId, refreshRoutine);

        bool    started = false;

        // Stopping first lets a new routine start from attempt 0 instead of the call being
        // ignored.
        if (refreshRoutine == true)
        {
            StopCaching();
        }

        // Returns false when a routine is already running.
        if (m_cachingRoutine == null)
        {
            m_cachingRoutine    = StartCoroutine(CacheVideosRoutine( placementId ));
            started             = true;
        }

        return started;
    }

    public void StopCaching()
    {
        if (m_cachingRoutine != null)
        {
            DKCLog.Log("VideoCacher | StopCaching");

            StopCoroutine(m_cachingRoutine);

            // A stopped routine raises no event.
            m_cachingRoutine    = null;
        }
    }

    private IEnumerator CacheVideosRoutine( string placementId )
    {
        DKCLog.Log("VideoCacher | StartCaching | placementId: {0}", placementId);

        // Wait until we can get ads.
        while (!Advertising.CanRequestVideos())
        {
            // Polls every 5 s with no limit.
            yield return new WaitForSeconds(CACHE_ATTEMPT_COOLDOWN);
        }


        // Try to get a video a few times.  We will do a cool off each time to allow other things to happen.
        for (int attempt = 0; attempt < CACHE_MAX_ATTEMPTS; attempt++)
        {
            // Attempts 0 to 4 wait 0, 5, 10, 15 and 20 s; attempt never reaches
            // CACHE_MAX_ATTEMPTS, so Min does not clamp.
            float   cooldown    = Mathf.Min(attempt, CACHE_MAX_ATTEMPTS) * CACHE_ATTEMPT_COOLDOWN;

            DKCLog.Log("VideoCacher | CachingAttempts: {0}/{1}, NextCooldown: {2}", attempt, CACHE_MAX_ATTEMPTS, cooldown);

            if (cooldown > 0.0f)
            {
                yield return new WaitForSeconds(cooldown);
            }

            // Cache ad queue
            Advertising.CacheVideo( placementId );

            // Wait for the video to be cached or timeout.
            yield return StartCoroutine(WaitForVideoToCache(placementId));

            // Is the video cached?
            if (m_cachedVideo != null && m_cachedVideo.State == Video.AdState.Ready)
            {
                DKCLog.Log("VideoCacher | CacheResult: {0}", m_cachedVideo.State);

                // Video is ready to play.
                if( OnVideoCachingStateChanged != null )
                {
                    OnVideoCachingStateChanged( VideoCachingState.VideoReady );
                }

                // All done here.
                m_cachingRoutine    = null;
                yield break;
            }

            DKCLog.Log("VideoCacher | CacheResult: {0}", "Failed attempt");

            // Failed to get a cached video, continue on to next attempt.
        }

        // Reached only after all 5 attempts fail.
        if (OnVideoCachingStateChanged != null)
        {
            OnVideoCachingStateChanged( VideoCachingState.NoVideos );
        }

        m_cachingRoutine    = null;
    }

    /// <summary>
    /// Ends at once for a missing, Undefined or Ready video; otherwise waits while Loading for at
    /// most 15 s. Any state other than Loading ends the wait, so the caller rechecks for Ready.
    /// </summary>
    private IEnumerator WaitForVideoToCache(string placementId)
    {
        // Get the cached video from the service.
        m_cachedVideo   = Advertising.GetVideo( placementId );

        // There are no cached videos, nothing to do.
        if (m_cachedVideo == null || m_cachedVideo.State == Video.AdState.Undefined)
        {
            yield break;
        }

        // The video is already ready.
        if (m_cachedVideo.State == Video.AdState.Ready)
        {
            yield break;
        }

        // We have to wait until the video is ready or we hit a timeout.
        {
            float   timeout = Time.realtimeSinceStartup + CACHING_TIMEOUT;

            yield return new WaitUntil(delegate() { return m_cachedVideo.State != Video.AdState.Loading || Time.realtimeSinceStartup >= timeout; });
        }
    }
}
