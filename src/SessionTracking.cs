using System;
using UnityEngine;

/// <summary>
/// Follows the player's sessions: one starts when the game has booted (a cold boot) or comes back
/// from the background, and ends when it goes to the background or quits. Each start counts a
/// session and, on a new day, an active day; each end adds its minutes to the playtime. All are
/// kept in TrackingStorage, flushed when a session ends or the profile is saved.
/// </summary>
public class SessionTracking : MonoBehaviour, IInitialised
{
    private const string LastSessionEndKey = "se:end";

    private DateTime m_sessionStart;
    private bool m_inSession;

    public bool IsColdBoot { get; private set; }

    /// <summary>
    /// From the end of the last session to the start of this one; 0 for the first session.
    /// </summary>
    public double SecondsBetweenSessions { get; private set; }

    public double SecondsToCompleteBoot { get; private set; }

    public double SecondsSinceSessionStart
    {
        get { return (DKCTime.UtcNow - m_sessionStart).TotalSeconds; }
    }

    public void Initialise()
    {
        SecondsToCompleteBoot = Time.realtimeSinceStartup;
        StartSession(true);
    }

    void OnApplicationPause(bool paused)
    {
        if (paused)
        {
            EndSession();
        }
        else
        {
            StartSession(false);
        }
    }

    void OnApplicationQuit()
    {
        EndSession();
    }

    private void StartSession(bool coldBoot)
    {
        if (m_inSession)
        {
            return;
        }
        m_inSession = true;
        IsColdBoot = coldBoot;
        m_sessionStart = DKCTime.UtcNow;
        double lastSessionEnd = TrackingStorage.GetDouble(LastSessionEndKey);
        SecondsBetweenSessions = lastSessionEnd > 0 ? DKCTime.UtcNowTimestamp - lastSessionEnd : 0;
        SessionStats.Reset();

        TrackingStorage.SetInt(TrackingStorage.OverallValue.Sessions, TrackingStorage.GetInt(TrackingStorage.OverallValue.Sessions) + 1);
        int today = (int)(DKCTime.UtcNowTimestamp / DKCTime.SECONDS_PER_DAY);
        if (TrackingStorage.GetInt(TrackingStorage.OverallValue.LastActiveDay) != today)
        {
            TrackingStorage.SetInt(TrackingStorage.OverallValue.ActiveDays, TrackingStorage.GetInt(TrackingStorage.OverallValue.ActiveDays) + 1);
            TrackingStorage.SetInt(TrackingStorage.OverallValue.LastActiveDay, today);
        }
        Tracking.SessionStart();
    }

    private void EndSession()
    {
        if (!m_inSession)
        {
            return;
        }
        m_inSession = false;
        float minutes = (float)(SecondsSinceSessionStart / 60);
        TrackingStorage.SetFloat(TrackingStorage.OverallValue.Playtime, TrackingStorage.GetFloat(TrackingStorage.OverallValue.Playtime) + minutes);
        TrackingStorage.SetDouble(LastSessionEndKey, DKCTime.UtcNowTimestamp);
        Tracking.SessionEnd();
        TrackingStorage.Flush();
    }
}
