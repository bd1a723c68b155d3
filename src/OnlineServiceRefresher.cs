using System;
using System.Collections;
using AppServer;
using MelriLor.PCubed;
using MelriLor.PCubed.Services;
using UnityEngine;

/// <summary>
/// Keeps the online services fresh: logs in to the backend (and the game server), takes the
/// server's time, fetches the player's messages and the backend's events, at once and then again
/// each RefreshDelay, after a one-off delay that was set, or when a refresh is asked for.
/// </summary>
public class OnlineServiceRefresher
{
    public enum RefreshStep
    {
        Idle,
        Login,
        ServerTime,
        Messages,
        Events
    }

    public event Action RefreshComplete;
    public event Action<RefreshStep> RefreshStepCompleted;

    private readonly OnlineServiceManager m_owner;
    private readonly PCubedManager m_pcubedManager;
    private bool m_refreshRequested;
    private DateTime? m_nextRefreshTime;

    public OnlineServiceRefresher(OnlineServiceManager owner, PCubedManager pcubedManager)
    {
        m_owner = owner;
        m_pcubedManager = pcubedManager;
        RefreshDelay = TimeSpan.FromMinutes(5);
    }

    public DateTime LastRefreshTime { get; private set; }
    public TimeSpan RefreshDelay { get; set; }
    public RefreshStep Step { get; private set; }

    public bool IsRefreshing
    {
        get { return Step != RefreshStep.Idle; }
    }

    public void RefreshNow()
    {
        m_refreshRequested = true;
    }

    /// <summary>
    /// The next refresh comes this many seconds from now instead of RefreshDelay after the last
    /// one; the ones after it keep RefreshDelay.
    /// </summary>
    public void SetRefreshDelay(double seconds)
    {
        m_nextRefreshTime = DateTime.UtcNow.AddSeconds(seconds);
    }

    /// <summary>
    /// Asks for a refresh only when RefreshDelay has passed since the last one.
    /// </summary>
    public void ConsiderRefresh()
    {
        if (DateTime.UtcNow - LastRefreshTime >= RefreshDelay)
        {
            m_refreshRequested = true;
        }
    }

    public IEnumerator Run()
    {
        while (true)
        {
            m_refreshRequested = false;
            m_nextRefreshTime = null;
            yield return Refresh();
            yield return new WaitUntil(() => m_refreshRequested || DateTime.UtcNow >= (m_nextRefreshTime ?? LastRefreshTime + RefreshDelay));
        }
    }

    IEnumerator Refresh()
    {
        Step = RefreshStep.Login;
        // A login that fails on the way ends only its own coroutine, not the refreshing.
        yield return m_owner.StartCoroutine(new PCubedLoginRequest().Run(m_pcubedManager));
        yield return RunGameServerStep();
        CompleteStep();

        Step = RefreshStep.ServerTime;
        var timeService = m_pcubedManager.GetService<TimeService>();
        if (timeService.ServerTimeReliability == TimeService.Reliability.TimeReliable)
        {
            DKCTime.SyncServerTime(timeService.ComputedCurrentServerTime);
        }
        CompleteStep();

        Step = RefreshStep.Messages;
        m_pcubedManager.GetService<MessagingService>().RequestMessages();
        CompleteStep();

        // The listeners take in the backend's events before the game server's are synced.
        Step = RefreshStep.Events;
        m_pcubedManager.GetService<LimitedTimeEventService>().RequestCurrentEvents();
        CompleteStep();
        yield return RunGameServerStep();

        LastRefreshTime = DateTime.UtcNow;
        Step = RefreshStep.Idle;
        if (RefreshComplete != null)
        {
            RefreshComplete();
        }
    }

    /// <summary>
    /// The game server's part of the step, in its own coroutine like the login.
    /// </summary>
    IEnumerator RunGameServerStep()
    {
        IEnumerator work = m_owner.GameServerStep(Step);
        if (work != null)
        {
            yield return m_owner.StartCoroutine(work);
        }
    }

    void CompleteStep()
    {
        if (RefreshStepCompleted != null)
        {
            RefreshStepCompleted(Step);
        }
    }
}
