using System;
using System.Collections;
using AppServer;
using MelriLor.PCubed;
using MelriLor.PCubed.Services;
using UnityEngine;

/// <summary>
/// Keeps the online services fresh: logs in to the backend, takes the server's time and fetches the
/// player's messages, at once and then again each RefreshDelay or when a refresh is asked for.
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

    private readonly MonoBehaviour m_owner;
    private readonly PCubedManager m_pcubedManager;
    private bool m_refreshRequested;

    public OnlineServiceRefresher(MonoBehaviour owner, PCubedManager pcubedManager)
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
            yield return Refresh();
            yield return new WaitUntil(() => m_refreshRequested || DateTime.UtcNow - LastRefreshTime >= RefreshDelay);
        }
    }

    IEnumerator Refresh()
    {
        Step = RefreshStep.Login;
        // A login that fails on the way ends only its own coroutine, not the refreshing.
        yield return m_owner.StartCoroutine(new PCubedLoginRequest().Run(m_pcubedManager));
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

        LastRefreshTime = DateTime.UtcNow;
        Step = RefreshStep.Idle;
        if (RefreshComplete != null)
        {
            RefreshComplete();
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
