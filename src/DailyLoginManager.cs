/*
 * Tracks the player's daily login rewards as a stack of Calendar records, where the last entry is
 * current, together with a reward index that counts up to MAX_REWARD_DAYS and the time the next
 * reward unlocks. ClaimReward hands out a chest and moves the unlock a day ahead. Once all days
 * are claimed, RefreshData asks the EventService whether a new calendar may start; if it may,
 * ChooseNextEvent advances or swaps calendars, stacking special cycles taken from inbox messages
 * on top of the default one. Initialise and Shutdown add and remove the inbox and refresher
 * subscriptions, and SaveProfile and LoadProfile persist the state in key-value storage.
 */
using AppServer;
using MelriLor.Core.Storage;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// This class handles the server logic for keeping track of when we have
/// to show the the player that it is time to claim his/her daily rewards.
/// It also badges the daily login area when a reward can be claimed.
/// </summary>
public class DailyLoginManager : MonoBehaviour, IDataLoadable, IProfileDelegate, IInitialised
{
	/// <summary>
	/// One calendar layer: the cycle type of definitions it walks, its position in that type's
	/// definition list, and, for special cycles, the GUID of the inbox message that started it.
	/// </summary>
	public class Calendar
	{
		public string CurrentCycle;
		public int CurrentDefinitionIndex;
		public string SpecialEventGUID;

		public Calendar(string type, int definitionIndex, string guid = null)
		{
			CurrentCycle = type;
			CurrentDefinitionIndex = definitionIndex;
			SpecialEventGUID = guid;
		}
	}


	public static readonly int MAX_REWARD_DAYS = 7;
	public static readonly string DAILY_LOGIN_TYPE_DEFAULT = "normal";


	/// <summary>
	/// Each event starts with an empty delegate, so it can be raised without a null check.
	/// </summary>
	public event Action OnNewCalendarStarted = delegate { };
	public event Action OnCalendarRefresh = delegate { };
	public event Action OnDailyLoginClaimed = delegate { };


	private DailyLoginDatabase m_database;
	private OnlineServiceManager m_onlineServiceManager;
	private InboxManager m_inboxManager;
	private List<Calendar> m_calendars = new List<Calendar>();
	private int m_nextRewardIndex;
	private DateTime m_nextClaimDateTime = DateTime.MinValue;
	private double m_nextClaimTimeStamp;
	private string m_lastSpecialEventGUID = string.Empty;


	public string Id { get { return GetType().Name; } }
	public DailyLoginDatabase Database { get { return m_database; } }
	public DateTime NextRewardClaimDateTime { get { return m_nextClaimDateTime; } }
	public double NextRewardClaimTimeStamp { get { return m_nextClaimTimeStamp; } }
	public double NextRewardRemainingTime { get { return m_nextClaimTimeStamp - DKCTime.UtcNowTimestamp; } }
	public int NextRewardIndex { get { return m_nextRewardIndex; } }
	/// <summary>
	/// True while a calendar exists and fewer than MAX_REWARD_DAYS rewards are claimed. With 7
	/// days, the index is 7 after the seventh claim, and the event stays inactive until a refresh
	/// starts a new calendar.
	/// </summary>
	public bool EventIsActive { get { return m_calendars.Count > 0 && m_nextRewardIndex < MAX_REWARD_DAYS; } }
	public int CurrentDefinitionIndex
	{
		get
		{
			return CurrentCalendar.CurrentDefinitionIndex;
		}
		private set
		{
			CurrentCalendar.CurrentDefinitionIndex = value;
		}
	}
	public string CurrentCycleType
	{
		get
		{
			return CurrentCalendar.CurrentCycle;
		}
		private set
		{
			CurrentCalendar.CurrentCycle = value;
		}
	}
	public DailyLoginDefinition CurrentCalendarDefinition
	{
		get
		{
			var calendar = CurrentCalendar;
			// Picks the definition by position within the definitions of the current cycle type,
			// so index 1 of type normal is the second normal definition.
			return m_database.GetDefinitionsOfType(calendar.CurrentCycle)[calendar.CurrentDefinitionIndex];
		}
	}
	public Calendar CurrentCalendar { get { return m_calendars.Last(); } }


	public void Initialise()
	{
		m_onlineServiceManager = ManagerCollection.Get<OnlineServiceManager>();
		m_onlineServiceManager.Refresher.RefreshComplete += OnlineServicesRefreshed;

		m_inboxManager = ManagerCollection.Get<InboxManager>();
		m_inboxManager.OnMessagesChanged += InboxMessagesChanged;
	}

	public void Shutdown()
	{
		m_inboxManager.OnMessagesChanged -= InboxMessagesChanged;
		m_onlineServiceManager.Refresher.RefreshComplete -= OnlineServicesRefreshed;
	}
	private void Update()
	{
		UpdateBadging();
	}


	public IEnumerator ClaimReward()
	{
		var def = CurrentCalendarDefinition;
		if (def == null)
			yield break;

		// NOTE: If the button is pressed this condition will never be hit, but conveniently enough the debug menu invokes
		// this and will allow quicker testing	
		if (DKCTime.UtcNowTimestamp < m_nextClaimTimeStamp)
			yield break;

		// Refresh data to prevent cheating
		if (!EventIsActive)
		{
			// Waited on so the checks below see the server's answer; a failed request leaves the
			// state as it was, and those checks then stop the claim.
			yield return StartCoroutine(RefreshData(true));

			// If login event is still not active then we can't claim rewards yet
			if (!EventIsActive)
				yield break;

			// If time hasn't passed yet, we still can't claim a reward
			if (DKCTime.UtcNowTimestamp < m_nextClaimTimeStamp)
				yield break;

			def = CurrentCalendarDefinition;
		}

        // The reward is chosen by the claim count within the current definition, so the first
        // claim of a calendar uses Rewards[0].
        var chest = ManagerCollection.Get<ChestManager>().MakeChest(def.Rewards[m_nextRewardIndex]);
        ManagerCollection.Get<ChestRewardManager>().ObtainChest(chest, EconomyTracking.Context.Calendar_Reward);

        m_nextRewardIndex++;
		// The DateTime and timestamp copies are set together so that badging, remaining time and
		// saving agree.
		m_nextClaimDateTime = DKCTime.UtcNow.AddSeconds(DKCTime.SECONDS_PER_DAY);
		m_nextClaimTimeStamp = DKCTime.ToTimestamp(m_nextClaimDateTime);
		SingletonInstance<Profile>.Instance.QueueSave(this);

		// Wait until reward popup has been shown
		yield return new WaitWhile(() => ManagerCollection.Get<SceneTransitionManager>().CurrentPopupType == PopupType.Mission);
		// The first wait lets any Mission popup that is already open clear; the second then holds
		// until a Mission popup becomes current again.
		yield return new WaitWhile(() => ManagerCollection.Get<SceneTransitionManager>().CurrentPopupType != PopupType.Mission);

		// Reward as already been claimed, start refresh if we can't unlock another one yet
		if (!EventIsActive)
			StartCoroutine(RefreshData(true));

		try
		{
			OnDailyLoginClaimed();
		}
		catch (Exception e)
		{
			DKCLog.Exception(e);
		}
	}

	// Check whether this cycle has another entry available
	private bool HasNextRewardInCycle()
	{
		var definitions = m_database.GetDefinitionsOfType(CurrentCycleType);
		// Example: with three definitions of this type and index 1, 3 > 2, so one more remains; at
		// index 2 the cycle is done.
		return definitions != null && definitions.Count > CurrentDefinitionIndex + 1;
	}


	public IEnumerator RefreshData(bool retryable=false)
	{
		var dailyLoginResultAwaiter = ManagerCollection.Get<OnlineServiceManager>()
			.GetService<EventService>().GetDailyLoginData();

		if (retryable)
			yield return dailyLoginResultAwaiter.RetryableWait();
		else
			yield return dailyLoginResultAwaiter.Wait();

		if (!dailyLoginResultAwaiter.IsSuccessful)
			yield break;

		var dailyLoginResult = dailyLoginResultAwaiter.Data;
		// When the server allows a new calendar, the local calendars change. Otherwise only the
		// server's unlock time is taken, and listeners are told to refresh.
		if (dailyLoginResult.IsNewCalendar)
		{
			ChooseNextEvent();
		}
		else
		{
			m_nextClaimTimeStamp = dailyLoginResultAwaiter.Data.UnlockTimestamp;
			m_nextClaimDateTime = DKCTime.ToDateTime(m_nextClaimTimeStamp);

			DKCLog.Error("Server said it's not time for a new calendar yet. Must wait {0} until next calendar will start.",
				NextRewardRemainingTime.TimeToString());

			OnCalendarRefresh();

			SingletonInstance<Profile>.Instance.QueueSave(this);
		}
	}

	private void ChooseNextEvent()
	{
		m_nextRewardIndex = 0;
		if (HasNextRewardInCycle())
		{
			CurrentDefinitionIndex += 1;

            // A special cycle with more definitions stays on top and continues with its next
            // definition. A default cycle falls through and may still be covered by a new special
            // event.
            if (CurrentCycleType != DAILY_LOGIN_TYPE_DEFAULT)
            {
                PostNewEventStarted();
                SingletonInstance<Profile>.Instance.QueueSave(this);
                return;
            }
		}

		// A finished special cycle drops its calendar record
		if (CurrentCycleType != DAILY_LOGIN_TYPE_DEFAULT)
		{
			m_calendars.RemoveLast();
		}

		// Appending a special event raises the start event itself, so the event is raised here
		// only when nothing was appended.
		if (!AppendSpecialDailyLoginEvent())
		{
			PostNewEventStarted();
		}
		SingletonInstance<Profile>.Instance.QueueSave(this);
	}

	private void PostNewEventStarted()
	{
		UpdateBadging();
		OnNewCalendarStarted();
	}

	private void UpdateBadging()
	{
		// Runs every frame from Update, so the badge switches on as soon as the unlock time
		// passes, with no other trigger.
		if (NextRewardRemainingTime <= 0)
			ManagerCollection.Get<GameAreaManager>().BadgeArea(GameAreas.DailyLogin, BadgeTypes.Exclaimation);
		else
			ManagerCollection.Get<GameAreaManager>().BadgeArea(GameAreas.DailyLogin, BadgeTypes.None);
	}

	private bool AppendSpecialDailyLoginEvent()
	{
		var messages = ManagerCollection.Get<InboxManager>().GetMessages(InboxMessageType.DailyLoginEvent);
		// Earliest expiry first, so the message closest to expiring wins; for example, expiries
		// 500 and 200 are ordered 200, 500.
		messages.Sort((a, b) => (int) (a.ExpiryTime - b.ExpiryTime));

		for (int i = 0; i < messages.Count; i++)
		{
			var message = messages[i];

			// Skipping the last used GUID keeps one message from starting the same special cycle
			// twice in a row.
			if (message.GUID == m_lastSpecialEventGUID)
				continue;

			m_lastSpecialEventGUID = message.GUID;
			var type = message.Get(InboxManager.Fields.DailyLoginEventType, DAILY_LOGIN_TYPE_DEFAULT);
			m_calendars.Add(new Calendar(type, 0, m_lastSpecialEventGUID));
			PostNewEventStarted();
			return true;
		}

		return false;
	}

	public void InboxMessagesChanged()
	{
		// Only refresh when profile is loaded
		if (!SingletonInstance<Profile>.Instance.IsLoaded)
			return;

		// No calendar available yet, try to refresh
		if (!EventIsActive)
		{
			StartCoroutine(RefreshData());
			return;
		}

		// Only add a special event at the start of a default cycle
		if (CurrentCycleType == DAILY_LOGIN_TYPE_DEFAULT && m_nextRewardIndex == 0)
		{
			AppendSpecialDailyLoginEvent();
		}
	}

    public void OnlineServicesRefreshed()
	{
		if(EventIsActive)
			return;
		
		// Try to get a new calendar now that the online services refresher is reset
		if (SingletonInstance<Profile>.Instance.IsLoaded)
		{
			StartCoroutine(RefreshData());
		}
	}
	public void LoadData(IDataLoader loader)
	{
		loader.Load<DailyLoginDatabase>("Data/DailyLoginDatabase", ref m_database);
	}

	public void SaveProfile()
	{
		// Key layout: c is the calendar count; i.y, i.i and i.g hold calendar i's type, index and
		// GUID; d is the reward index; ts is the unlock timestamp; lg is the last special GUID. A
		// null GUID is not written.
		var profileData = KeyValueStorage.GrabDictionary("dkc:dyln");

        profileData.BulkClear();
        profileData.BulkSet("c", m_calendars.Count);
        for(int i = 0; i < m_calendars.Count; i++)
		{
			profileData.BulkSet(i + ".y", m_calendars[i].CurrentCycle);
			profileData.BulkSet(i + ".i", m_calendars[i].CurrentDefinitionIndex);
			if (m_calendars[i].SpecialEventGUID != null)
				profileData.BulkSet(i + ".g", m_calendars[i].SpecialEventGUID);
		}

		profileData.BulkSet("d", m_nextRewardIndex);
		profileData.BulkSet("ts", m_nextClaimTimeStamp);
		profileData.BulkSet("lg", m_lastSpecialEventGUID);

		profileData.FinishBulk();

    }

	public void LoadProfile()
	{
		m_calendars.Clear();
		DictionaryValue profileData;
		if (KeyValueStorage.TryGetKeyValue("dkc:dyln", out profileData))
		{
			var count = profileData.Get("c", 0);
			for (int i = 0; i < count; i++)
			{
				var type = profileData.Get(i + ".y", DAILY_LOGIN_TYPE_DEFAULT);
				var definitionIndex = profileData.Get(i + ".i", 0);
				// An unwritten GUID comes back as string.Empty rather than null.
				var guid = profileData.Get(i + ".g", string.Empty);
				
				m_calendars.Add(new Calendar(type, definitionIndex, guid));
			}

			m_nextRewardIndex = profileData.Get("d", 0);
			// Without a stored timestamp, the unlock time is now, so the reward is claimable at
			// once.
			m_nextClaimTimeStamp = profileData.Get("ts", DKCTime.UtcNowTimestamp);
			m_lastSpecialEventGUID = profileData.Get("lg", string.Empty);

			m_nextClaimDateTime = DKCTime.ToDateTime(m_nextClaimTimeStamp);
		}
		else
		{
			// With no saved data, the player starts on a single default calendar at definition 0,
			// and the unlock timestamp keeps its field value.
			m_calendars.Add(new Calendar(DAILY_LOGIN_TYPE_DEFAULT, 0, null));      // Initialize calendar
      	}
	}

	public void PostLoadProfile ()
	{
	}

	public int DEBUG_SetCurrentDatabaseIndex(int index)
	{
		var definitions = m_database.GetDefinitionsOfType(CurrentCycleType);
		int count = definitions == null ? 0 : definitions.Count;
		// Keeps the index inside the type's list; for example, with four definitions, 9 becomes 3
		// and -2 becomes 0.
		int newIndex = Mathf.Clamp(index, 0, count - 1);
		CurrentDefinitionIndex = newIndex;
		SingletonInstance<Profile>.Instance.QueueSave(this);
		return newIndex;
	}

	public int DEBUG_SetNextRewardIndex(int index)
	{
		int max = CurrentCalendarDefinition.Rewards.Length;
		int newIndex = Mathf.Clamp(index, 0, max - 1);
		m_nextRewardIndex = newIndex;
		SingletonInstance<Profile>.Instance.QueueSave(this);
		return newIndex;
	}

	public void DEBUG_SetCycleType(string newType)
	{
		CurrentCycleType = newType;
		SingletonInstance<Profile>.Instance.QueueSave(this);
	}

	public IEnumerator DEBUG_ResetDailyLogin()
	{
        var op = ManagerCollection.Get<OnlineServiceManager>().GetService<EventService>().SetDailyLoginTimer(0);
        yield return op.RetryableWait();

		// calendars reset
		while (m_calendars.Count > 1) m_calendars.RemoveLast();
		CurrentDefinitionIndex = 0;
		m_nextRewardIndex = 0;

		// timings reset
		m_nextClaimTimeStamp = DKCTime.UtcNowTimestamp;
		m_nextClaimDateTime = DKCTime.UtcNow;
		m_lastSpecialEventGUID = string.Empty;

		SingletonInstance<Profile>.Instance.QueueSave(this);
    }

	public IEnumerator DEBUG_AlmostResetDailyLogin()
	{
        // The server timer and the local unlock time are both set to ten seconds from now, so the
        // two agree.
        var op = ManagerCollection.Get<OnlineServiceManager>().GetService<EventService>().SetDailyLoginTimer(10);
        yield return op.RetryableWait();

        m_nextClaimTimeStamp = DKCTime.UtcNowTimestamp + 10;
		m_nextClaimDateTime = DKCTime.UtcNow.AddSeconds(10);

		SingletonInstance<Profile>.Instance.QueueSave(this);
	}

	public void DEBUG_ResetClientTime()
	{
		m_nextClaimTimeStamp = DKCTime.UtcNowTimestamp;
		m_nextClaimDateTime = DKCTime.UtcNow;

		SingletonInstance<Profile>.Instance.QueueSave(this);
	}

	public IEnumerator DEBUG_ResetServerTime()
	{
        // Only the server timer changes; the local unlock time is left as it is.
        var op = ManagerCollection.Get<OnlineServiceManager>().GetService<EventService>().SetDailyLoginTimer(0);
        yield return op.RetryableWait();
    }
}
