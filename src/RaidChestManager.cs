/*
 * Tracks the sequence of key chests bought during a leaderboard event. It keeps an index into the
 * chest list loaded from data, the event id that index belongs to, and a server timestamp after
 * which the next chest may be opened. PurchaseChestRoutine asks the event service for permission,
 * and _PurchaseChest then charges the wallet, grants the chest and advances the index. When the
 * current event id changes, the index and timestamp reset and a save is queued. Initialise and
 * LoadData must both run before the chest accessors are used.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using AppServer;
using Clicker.Components.Monetisation;
using Clicker.Core;
using Crashlytics = Fabric.Crashlytics.Crashlytics;
using UnityEngine;
using MelriLor.Core;
using MelriLor.Core.Storage;
using MelriLor.PCubed;
using MelriLor.PCubed.Services;

public class RaidChestManager : MonoBehaviour, IInitialised, IProfileDelegate, IDataLoadable
{
    private ChestManager            m_chestManager;
    private LeaderboardEventManager m_eventManager;
    private TimeService             m_timeService;

    /// <summary>
    /// Stays null until LoadData runs, so the chest accessors and HasPurchasedAllChests throw
    /// before that.
    /// </summary>
    private List<PVPKeyChestDefinition> m_chests;

    private int m_chestIndex;
    /// <summary>
    /// Starts at -1, so the first CheckForEventChange with any other id resets the chest state.
    /// </summary>
    private int m_eventId               = -1;
    /// <summary>
    /// Server time in the units of ComputedCurrentServerTimeRaw. It is 0 after a reset and is
    /// otherwise set from the server's unlock timestamp.
    /// </summary>
    private double m_resetTimestamp;
    private const double NO_TIMER       = -1.0;
    public Action RaidChestTimerExpired;

    public Chest CurrentChest { get { return m_chestManager.MakeChest(GetCurrentChestDefinition().KeyChestId); } }
    /// <summary>
    /// True for any non-negative timestamp, including 0 right after a reset.
    /// </summary>
    public bool ChestAvailable { get { return ( m_resetTimestamp >= 0 ); } }
    public int EventID { get { return m_eventId; } }
    public bool IsTimerActive { get { return TimeRemaining > 0.0; } }
    public bool HasPurchasedAllChests { get { return ( m_chestIndex >= m_chests.Count ); } }
    public double TimeRemaining
    {
        get
        {
            long currentTimeStamp = m_timeService.ComputedCurrentServerTimeRaw;

            // Never negative. With a reset time of 1000 and a server time of 940 it gives 60; with
            // a server time of 1100 it gives 0.
            double timeremaining = m_resetTimestamp - currentTimeStamp; 
            return MathsUtils.Clamp(timeremaining, 0.0, double.MaxValue);
        }
    }

    public void Initialise()
    {
        m_chestManager      = ManagerCollection.Get<ChestManager>();
        m_eventManager      = ManagerCollection.Get<LeaderboardEventManager>();
        m_timeService       = ManagerCollection.Get<OnlineServiceManager>().GetPCubedService<TimeService>();
        // Shutdown removes the same handler, so each Initialise should be paired with one
        // Shutdown.
        m_eventManager.CurrentEventChanged += CheckForEventChange;
    }

    public void Shutdown()
    {
        m_eventManager.CurrentEventChanged -= CheckForEventChange;
    }

    public string Id { get { return GetType().Name; } }

    public void SaveProfile()
    {
        // Clears the stored record and writes three keys. The key names must match those read by
        // LoadProfile.
        var record = KeyValueStorage.GrabDictionary("RaidChestManager");
        record.BulkClear();
        record.BulkSet("ChestIndex", m_chestIndex);
        record.BulkSet("EventId", m_eventId);
        record.BulkSet("Timestamp", m_resetTimestamp);
        record.FinishBulk();
    }

    /// <summary>
    /// A missing record or key leaves that field at its current value.
    /// </summary>
    public void LoadProfile()
    {
        DictionaryValue record;

        if(KeyValueStorage.TryGetKeyValue("RaidChestManager", out record))
        {
            int intvalue;

            if(record.TryGetValue("ChestIndex", out intvalue))
            {
                m_chestIndex = intvalue;
            }
            if(record.TryGetValue("EventId", out intvalue))
            {
			    m_eventId = intvalue;
            }
            double doubleValue;
            if(record.TryGetValue("Timestamp", out doubleValue))
            {
                m_resetTimestamp = doubleValue;
            }
        }
    }

    public void PostLoadProfile() {}

    public void LoadData(IDataLoader loader)
    {
        var chestDatabase = loader.Load<PVPKeyChestDatabase>("Data/PVPKeyChestDatabase");

        m_chests = new List<PVPKeyChestDefinition>(chestDatabase.Count);

        for(int i = 0; i < chestDatabase.Count; i++)
        {
            m_chests.Add(chestDatabase[i]);
        }
    }

    void Update()
    {
        if (m_resetTimestamp > 0)
        {
            long currentTimeStamp = m_timeService.ComputedCurrentServerTimeRaw;
            // Runs every frame, so the expiry action is raised on each frame after the timestamp
            // passes, for as long as the timestamp stays positive.
            bool isTimerExpired = ( currentTimeStamp - (long)m_resetTimestamp ) >= 0;
            if ( isTimerExpired )
            {
                if ( RaidChestTimerExpired != null )
                {
                    RaidChestTimerExpired();
                }
            } 
        }
    }

    /// <summary>
    /// After the last chest is bought the index passes the end, and the last chest keeps being
    /// returned. An empty list would throw here because of index -1.
    /// </summary>
    public PVPKeyChestDefinition GetCurrentChestDefinition()
    {
        // index will not always advance to last chest in the list, so clamp to list
        if ( m_chestIndex < m_chests.Count )
        {
            return m_chests[ m_chestIndex ];
        }
        return m_chests[ m_chests.Count - 1];
    }

    /// <summary>
    /// Returns the chest after the current one, or the last chest when there is none after it. Its
    /// cooldown is what the server is given when the current chest opens.
    /// </summary>
    public PVPKeyChestDefinition GetNextChestDefinition()
    {
        int nextindex = ( m_chestIndex + 1);
        if ( nextindex < m_chests.Count )
        {
            return m_chests[ nextindex ];
        }
        return m_chests[ m_chests.Count - 1];
    }

    public bool CanAffordPurchase()
    {
        Chest chest = CurrentChest;
        double purchaseCost = chest.Definition.PurchaseCost;
        var wallet  = Profile.Instance.GetWallet(chest.Definition.PurchaseCurrency);
        return wallet.CanAfford(purchaseCost);
    }

    /// <summary>
    /// The server decides whether the chest may open; either way its unlock timestamp becomes the
    /// new reset time. Without a chest nothing is asked.
    /// </summary>
    public IEnumerator PurchaseChestRoutine(Chest chest)
    {
        if (chest == null)
        {
            yield break;
        }
        var events = ManagerCollection.Get<OnlineServiceManager>().GetService<EventService>();
        // Sends the event id and the following chest's cooldown, so the returned unlock timestamp
        // is the wait before the next purchase.
        var asyncOp = events.OpenChest(EventID, GetNextChestDefinition().KeyChestCooldownSeconds);
        yield return StartCoroutine(asyncOp.RetryableWait());

        // When the request fails, nothing changes: no chest is granted and the timestamp stays the
        // same.
        if(asyncOp.IsSuccessful)
        {
            var cooldownResult = asyncOp.Data;

            if(cooldownResult.AllowedToOpen)
            {
                _PurchaseChest(chest);
                // The timestamp is taken even when _PurchaseChest declines for lack of funds.
                m_resetTimestamp = asyncOp.Data.UnlockTimestamp;
            }
            else
            {
                m_resetTimestamp = asyncOp.Data.UnlockTimestamp;
                DKCLog.Error("RaidChestManager::PurchaseChestRoutine | Tried to open chest but server said it was still on cooldown");
                Crashlytics.RecordCustomException("ChestOnCooldownException", "Tried to open chest but server said it was still on cooldown", new System.Diagnostics.StackTrace() ); 
            } 
        }
    }

    /// <summary>
    /// Checks affordability again, because the wallet can change while the routine waits on the
    /// server. The chest is granted before the cost is spent, and IncrementChest then queues the
    /// save.
    /// </summary>
    private void _PurchaseChest(Chest chest)
    {
        var cost    = chest.Definition.PurchaseCost; 
        var wallet  = Profile.Instance.GetWallet(chest.Definition.PurchaseCurrency);

        if(wallet.CanAfford(cost))
        {
            var chestManager    = ManagerCollection.Get<ChestRewardManager>();

            chestManager.ObtainChest(chest, EconomyTracking.Context.PvP_Key_Chest);
            wallet.Spend(cost, EconomyTracking.Context.PvP_Key_Chest, m_eventId.ToString());
            IncrementChest();
        }
    }

    /// <summary>
    /// When the event id has not changed, loaded progress is kept. A new id restarts at the first
    /// chest with a zero timestamp.
    /// </summary>
    public void CheckForEventChange()
    {
        // Reset the store for new events
        if(m_eventId != m_eventManager.CurrentEventID)
        {
            ResetAll();
            m_eventId = m_eventManager.CurrentEventID;
            Profile.Instance.QueueSave(this);
        }
    }

    private void ResetAll()
    {
        m_chestIndex = 0;
        m_resetTimestamp = 0;
    }

    private void IncrementChest()
    {
        m_chestIndex ++;
        Profile.Instance.QueueSave(this);
    }
    /// <summary>
    /// These setters do no range check and queue no save. An index beyond the list is still handled
    /// by the clamping in the accessors.
    /// </summary>
    public void SetTimestamp( double timestamp )
    {
        m_resetTimestamp = timestamp;
    }
    public void SetChestIndex( int index )
    {
        m_chestIndex = index;
    }
}
