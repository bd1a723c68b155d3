using System;
using System.Collections;
using System.Collections.Generic;
using AppServer;
using UnityEngine;

/// <summary>
/// OnlineServiceManager's game server side: the game server's user (signed in after the backend,
/// with the dungeon uploaded), the leaderboard events LeaderboardEventManager keeps, and the PvP
/// attacks PVPAttackRaidManager runs, with the attack chest's timer. App creates both managers;
/// this holds them and hands the popups' calls on to them.
/// </summary>
public partial class OnlineServiceManager
{
    /// <summary>
    /// Seconds the server holds the next attack chest after one opens.
    /// </summary>
    [SerializeField] private int m_attackChestCooldownSeconds;

    private LeaderboardEventManager m_leaderboardEventManager;
    private PVPAttackRaidManager m_attackRaidManager;
    private EventService.OpenChestResult m_attackChestStatus;
    private bool m_postRaidSequencePending;

    public PVPAttackRaidManager AttackRaidManager
    {
        get { return m_attackRaidManager; }
    }

    /// <summary>
    /// Whether the game server has banned the signed-in player.
    /// </summary>
    public bool Banned
    {
        get
        {
            OnlineServiceUser user = GetService<AppServer.UserService>().User;
            return user != null && user.Banned;
        }
    }

    /// <summary>
    /// The current event's leaderboard, best first; empty without one.
    /// </summary>
    public List<LeaderboardEntry> LeaderboardEntries
    {
        get { return m_leaderboardEventManager.HasLeaderboards ? m_leaderboardEventManager.CurrentEvent.LeaderboardEntries : new List<LeaderboardEntry>(); }
    }

    partial void AddGameServerServices()
    {
        m_services.Add(new AppServer.UserService());
    }

    partial void JoinEventManagers()
    {
        m_leaderboardEventManager = ManagerCollection.Get<LeaderboardEventManager>();
        m_attackRaidManager = ManagerCollection.Get<PVPAttackRaidManager>();
        m_attackRaidManager.Initialise(GetService<EventService>());
        m_attackRaidManager.StateChanged += AttackRaidStateChanged;
    }

    partial void RefreshGameServer(OnlineServiceRefresher.RefreshStep step, ref IEnumerator work)
    {
        if (!IsPCubedConnected())
        {
            return;
        }
        if (step == OnlineServiceRefresher.RefreshStep.Login && !GetService<AppServer.UserService>().IsLoggedIn)
        {
            work = LoginToGameServer();
        }
        else if (step == OnlineServiceRefresher.RefreshStep.Events)
        {
            work = SyncEvents();
        }
    }

    /// <summary>
    /// The login brings the attack chest's timer; the dungeon is uploaded so that others can raid it.
    /// </summary>
    IEnumerator LoginToGameServer()
    {
        var userService = GetService<AppServer.UserService>();
        yield return userService.Login();
        if (userService.IsLoggedIn)
        {
            m_attackChestStatus = userService.AttackChestStatusOnLogin;
            yield return userService.UpdateUserState();
        }
    }

    /// <summary>
    /// The events the inbox names are fetched, the current one chosen, and the raids on the
    /// player's dungeon read from the inbox.
    /// </summary>
    IEnumerator SyncEvents()
    {
        yield return m_leaderboardEventManager.RetrieveEventResultsCoroutine();
        m_leaderboardEventManager.SelectCurrentEvent();
        if (m_leaderboardEventManager.CurrentEvent != null)
        {
            yield return m_leaderboardEventManager.RetrieveDefenseResultsCoroutine();
        }
    }

    /// <summary>
    /// Uploads the player's dungeon (after a raid restores it).
    /// </summary>
    public void SubmitDungeonState()
    {
        StartCoroutine(GetService<AppServer.UserService>().UpdateUserState());
    }

    /// <summary>
    /// Matchmakes and raids in the current event with the picked raiders and spell cards.
    /// </summary>
    public Coroutine GoRaiding(List<Character> raiders)
    {
        return m_attackRaidManager.StartCoroutine(m_attackRaidManager.GoRaiding(m_leaderboardEventManager.CurrentEventID, raiders, ManagerCollection.Get<SpellCardManager>().PickedSpellCards));
    }

    /// <summary>
    /// A raid's result is waiting to be sent while its results are shown.
    /// </summary>
    public bool IsSendingAttackResult()
    {
        return m_attackRaidManager.CurrentState == PVPAttackRaidManager.State.DisplayingRaidResults;
    }

    /// <summary>
    /// From a raid's results until the PvP hub has shown what they changed.
    /// </summary>
    public bool ShouldDoPostRaidSequence()
    {
        return m_postRaidSequencePending;
    }

    public void PostRaidSequenceDone()
    {
        m_postRaidSequencePending = false;
    }

    void AttackRaidStateChanged(PVPAttackRaidManager.State state)
    {
        if (state == PVPAttackRaidManager.State.DisplayingRaidResults)
        {
            m_postRaidSequencePending = true;
        }
    }

    /// <summary>
    /// The entries just above and below the player on the current event's leaderboard, or null.
    /// </summary>
    public void GetEntriesAroundPlayerInCurrentEvent(out LeaderboardEntry above, out LeaderboardEntry below)
    {
        above = null;
        below = null;
        List<LeaderboardEntry> entries = LeaderboardEntries;
        long playerId = m_leaderboardEventManager.UserScore.id;
        int index = entries.FindIndex(entry => entry.id == playerId);
        if (index < 0)
        {
            return;
        }
        if (index > 0)
        {
            above = entries[index - 1];
        }
        if (index + 1 < entries.Count)
        {
            below = entries[index + 1];
        }
    }

    /// <summary>
    /// When the server lets the next attack chest open, as the login or the last opening said.
    /// </summary>
    public DateTime GetCurrentChestUnlockDate()
    {
        return MelriLor.PCubed.Helpers.EpochTimeToUTCTime(m_attackChestStatus.UnlockTimestamp);
    }

    /// <summary>
    /// Asks the server to open the current event's attack chest; its answer becomes the chest's timer.
    /// </summary>
    public AppServer.AsyncOperation<EventService.OpenChestResult> AttemptToOpenChest()
    {
        var operation = GetService<EventService>().OpenChest(m_leaderboardEventManager.CurrentEventID, m_attackChestCooldownSeconds);
        operation.Request.Completed += request =>
        {
            if (operation.IsSuccessful)
            {
                m_attackChestStatus = operation.Data;
            }
        };
        return operation;
    }
}
