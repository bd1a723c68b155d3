/*
 * Tracks the player's PvP leaderboard events and keeps one shared LeaderboardEntry for the local
 * user's rank, score and tier. On each Events refresh step it mirrors the event IDs of the PCubed
 * event service, and it fetches event data and rewards for leaderboard inbox messages. Among the
 * events that have not been displayed, the one ending soonest becomes current. Attack results are
 * posted to the EventService and then applied locally to keys, XP and the current leaderboard,
 * while defense results are built from Raided inbox messages. Final and daily rewards are claimed
 * on the server and granted as chests, optionally with an offer cached at match-up time; cached
 * offers, career best rank and the last seen offer persist through profile save and load.
 * Initialise must run first, since it creates the lists and subscribes to refresh, login and offer
 * updates.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Fabric;

using MelriLor.PCubed;
using MelriLor.PCubed.Services;

using MelriLor.Core;
using MelriLor.Core.Storage;

using AppServer;

/// <summary>
/// Handles the Leaderboards/ PvPs
/// </summary>
public sealed class LeaderboardEventManager : MonoBehaviour, IInitialised, IProfileDelegate
{
    /// <summary>
    /// Raised with the user's tier first, then rank, after LoadUserStateFromEventData and after a
    /// successful attack submission.
    /// </summary>
    public System.Action<int,int> OnUserScoreChanged;
    /// <summary>
    /// Raised by SetCurrentEvent only when the selected event's ID differs from the previous
    /// current ID.
    /// </summary>
    public System.Action CurrentEventChanged;
    /// <summary>
    /// Raised when a data response for the current event arrives and no pending result is waiting
    /// for that event.
    /// </summary>
    public System.Action CurrentEventFullyLoaded;
    /// <summary>
    /// Raised once per event by CheckForExpiredEvent, after the remaining time reaches zero.
    /// </summary>
    public System.Action CurrentEventExpired;
    public System.Action DefenseResultsCleared;
    public System.Action BadgesChanged;
    public System.Action DailyRewardsClaimed;

    // offers that have been persisted, need to live longer than the server event
    // to persist rewards after the pvp event
    [System.Serializable]
    public class LeaderboardOfferEvent
    {
        /// <summary>
        /// Raw server time of the last match-up. PopulateWithEventsFromPCubed drops the entry once
        /// this is kMaxCachedOfferDays old and its event is no longer current.
        /// </summary>
        [SerializeField] public float LastMatchUpTimeStamp;
        // these 2 lists are related, but we don't save dictionaries
        public List<string> OfferEventIDs = new List<string>();
        /// <summary>
        /// Pairs by index with OfferEventIDs. OnPVPMatchUp adds to both lists together and
        /// ProcessLeaderboardReward reads both at the same index, so the two lists must keep the
        /// same length.
        /// </summary>
        public List<int> OfferLeaderboardIndexs = new List<int>();
    }

    /// <summary>
    /// IDs of the events currently listed by LimitedTimeEventService. PopulateWithEventsFromPCubed
    /// rebuilds this list on each Events refresh step.
    /// </summary>
    private List<long> m_pcubedEventRewards;
    /// <summary>
    /// Event IDs of the entries in m_pendingEventRewards, kept in step with that list.
    /// GatherDataRequests uses it to skip duplicates, and HasEventResult reads its count.
    /// </summary>
    private List<long> m_pendingEventRewardIDs;
    private List<TopEmployeeResult> m_pendingEventRewards;

    /// <summary>
    /// Events parsed from server data. ParseEventData updates an entry in place when the ID matches
    /// instead of adding a second entry for it.
    /// </summary>
    private List<TopEmployeeEvent> m_serverEvents;
    private TopEmployeeEvent m_currentEvent;
    private List<PvPDefenseResult> m_unreadDefenseResults = new List<PvPDefenseResult>();

    /// <summary>
    /// <para>Score container which represents the user's current score</para>
    /// <para>The instance of this container will always stay the same</para>
    /// </summary>
    private LeaderboardEntry m_userScore;

    private OnlineServiceManager m_onlineServiceManager;
    private LimitedTimeOfferManager m_limitedTimeOfferManager;
    /// <summary>
    /// Offers bound at match-up, keyed by leaderboard event ID. SaveProfile writes them out and
    /// LoadProfile reads them back.
    /// </summary>
    private Dictionary<long, LeaderboardOfferEvent> m_cachedOffers = new Dictionary<long, LeaderboardOfferEvent>();

    private EventService.OpenChestResult m_mostRecentOpenChestResult;
    private int m_currentEventID;
    /// <summary>
    /// A lower rank is better. LoadProfile defaults this to int.MaxValue, so the first claimed rank
    /// always replaces it.
    /// </summary>
    private int m_previousCareerBestRank;
    /// <summary>
    /// Guards RetrieveEventResultsCoroutine so only one run proceeds at a time. Later calls wait in
    /// WaitUntil until the flag clears.
    /// </summary>
    private bool m_isRetrievingResults;
    private bool m_isGettingDefenseResults;
    private bool m_hasLeaderboards = false;
    private bool m_hasPrizesBadge = false;
    /// <summary>
    /// GUID of the last offer the user saw in the prizes view. It is empty when none has been
    /// recorded.
    /// </summary>
    private string m_lastSeenOffer = string.Empty;

    private static readonly string s_previousCareerBestKey = "dkc:prevBestRank";
    private static readonly string s_savedOfferKeys = "dkc:event:offer";
    private const string s_lastSeenKey = "pvphub:pg:ls";

    /// <summary>
    /// Sentinel for "no current event". HasEvent compares the current event ID against it.
    /// </summary>
    private static readonly int s_invalidEvent = -1;

    private const int kMaxCachedOfferDays = 14;

    #region Getters/ Setters

    public List<PvPDefenseResult> UnreadDefenseResults { get { return m_unreadDefenseResults; } }

    public List<long> PcubedEventIDs { get { return m_pcubedEventRewards; } }

    public List<TopEmployeeResult> PendingEventRewards { get { return m_pendingEventRewards; } }
    public List<TopEmployeeEvent> ServerEvents { get { return m_serverEvents; } }
    public LeaderboardEntry UserScore { get { return m_userScore; } }
    public TopEmployeeEvent CurrentEvent { get { return m_currentEvent; } }
    public int CurrentEventID { get { return m_currentEventID; } }
    public int PreviousCareerBestRank { get { return m_previousCareerBestRank; } }

    /// <summary>
    /// True when either the current PCubed event list or the pending reward IDs hold entries. The
    /// null checks let it be read before Initialise creates the lists.
    /// </summary>
    public bool HasPCubedEventsToProcess
    {
        get
        {
            return
            (m_pcubedEventRewards != null && m_pcubedEventRewards.Count > 0) ||
            (m_pendingEventRewardIDs != null && m_pendingEventRewardIDs.Count > 0);
        }
    }

    public bool HasLeaderboards { get { return m_currentEvent != null && m_currentEvent.LeaderboardEntries != null && m_currentEvent.LeaderboardEntries.Count > 0; } }
    public bool HasEvent { get { return m_currentEventID != s_invalidEvent; } }
    public bool HasEventResult { get { return m_pendingEventRewardIDs.Count > 0; } }

    /// <summary>
    /// End timestamp minus computed server time, truncated to int. For example, an end of 1000 at a
    /// server time of 940 gives 60. It goes negative once the end has passed, and it is 0 when
    /// there is no time service or no current event.
    /// </summary>
    public int RemainingSecondsInCurrentEvent
    {
        get
        {
            int seconds = 0;

            TimeService timeService = ManagerCollection.Get<OnlineServiceManager>().GetPCubedService<TimeService>();
            if (timeService != null && m_currentEvent != null)
            {
                seconds = (int)(m_currentEvent.EventEndTimestamp - timeService.ComputedCurrentServerTimeRaw);
            }

            return seconds;
        }
    }

    /// <summary>
    /// Same arithmetic as RemainingSecondsInCurrentEvent, applied to the next daily reward
    /// timestamp.
    /// </summary>
    public int SecondsUntilNextDailyRewardPayout
    {
        get
        {
            int seconds = 0;

            TimeService timeService = ManagerCollection.Get<OnlineServiceManager>().GetPCubedService<TimeService>();
            if (timeService != null && m_currentEvent != null)
            {
                seconds = (int)(m_currentEvent.NextDailyRewardsTimestamp - timeService.ComputedCurrentServerTimeRaw);
            }

            return seconds;
        }
    }

    public int TotalUnclaimedDailyRewards()
    {
        return m_currentEvent == null || m_currentEvent.UnclaimedDailyRewards == null ? 0 : m_currentEvent.UnclaimedDailyRewards.Count;
    }

    public bool HasUnclaimedDailyRewards()
    {
        return TotalUnclaimedDailyRewards() > 0;
    }

    /// <summary>
    /// True only when some pending result is ready and has not yet been displayed.
    /// </summary>
    public bool HasUndisplayedEventResults()
    {
        if (!HasEventResult)
        {
            return false;
        }

        for (int i = 0; i < m_pendingEventRewards.Count; ++i)
        {
            if (m_pendingEventRewards[i].IsReady && !m_pendingEventRewards[i].Displayed)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// True as soon as one unread defense result has a GetScore above zero. It is false for an
    /// empty or null list.
    /// </summary>
    public bool HasDefenseResultsWithKeys()
    {
        if (m_unreadDefenseResults == null || m_unreadDefenseResults.Count == 0)
        {
            return false;
        }

        for (int i = 0; i < m_unreadDefenseResults.Count; ++i)
        {
            int score = m_unreadDefenseResults[i].GetScore();

            if (score > 0)
            {
                return true;
            }
        }

        return false;
    }

    public int CurrentTier
    {
        get
        {
            // -1 means the score container does not exist yet, that is, before Initialise.
            return m_userScore == null ? -1 : m_userScore.Tier;
        }
    }

    #endregion

    #region IInitialised Methods

    /// <summary>
    /// Collections are created here rather than in field initialisers, so list getters return null
    /// until this runs. The lists exist before the refresh and login subscriptions, so handlers
    /// fired during setup find them ready.
    /// </summary>
    public void Initialise()
    {
        // PCubed events
        m_pcubedEventRewards = new List<long>();

        // Everything else
        m_serverEvents = new List<TopEmployeeEvent>();

        m_pendingEventRewards = new List<TopEmployeeResult>();
        m_pendingEventRewardIDs = new List<long>();

        m_userScore = new LeaderboardEntry();
        m_userScore.IsLocalScore = true;

        m_currentEventID = s_invalidEvent;
        m_onlineServiceManager = ManagerCollection.Get<OnlineServiceManager>();
        m_onlineServiceManager.Refresher.RefreshStepCompleted += RefreshStepCompleted;

        m_limitedTimeOfferManager = ManagerCollection.Get<LimitedTimeOfferManager>();

        MelriLor.PCubed.Services.UserService user_service = m_onlineServiceManager.GetPCubedService<MelriLor.PCubed.Services.UserService>();
        user_service.LoginChanged += HandleLoginChanged;
        // The login at the start comes before this subscription.
        HandleLoginChanged(user_service.CurrentUser);

        m_limitedTimeOfferManager.OnOffersUpdated += UpdateBadge;

    }

    #endregion

    #region Shutdown
    /// <summary>
    /// Removes the refresher and login subscriptions added in Initialise.
    /// </summary>
    public void Shutdown()
    {
        m_onlineServiceManager.Refresher.RefreshStepCompleted -= RefreshStepCompleted;

        MelriLor.PCubed.Services.UserService user_service = m_onlineServiceManager.GetPCubedService<MelriLor.PCubed.Services.UserService>();
        user_service.LoginChanged -= HandleLoginChanged;
    }
    #endregion

    #region IProfileDelegate implementation
    /// <summary>
    /// Profile key for this delegate; it is the type name, so it stays fixed across instances.
    /// </summary>
    public string Id { get { return this.GetType().Name; } }
    /// <summary>
    /// Writes the career best rank, the cached offers and the last seen offer GUID to key-value
    /// storage.
    /// </summary>
    public void SaveProfile()
    {
        DKCLog.Log("Saving Leaderboard with {0} offers", m_cachedOffers.Count);
        KeyValueStorage.SetValue(s_previousCareerBestKey, m_previousCareerBestRank);

        DictionaryValue offerDictionary = KeyValueStorage.GrabDictionary(s_savedOfferKeys);
        // The stored dictionary is cleared and rewritten in bulk, so offers removed from
        // m_cachedOffers also disappear from storage.
        offerDictionary.BulkClear();
        foreach (var offer in m_cachedOffers)
        {
            if (offer.Value.OfferEventIDs.Count == 0)
            {
                DKCLog.Log("Saving offer with 0 EventID's! Should this leaderboard give a reward from the offer?");
            }

            // save as json to get List<> support
            string serialized = JsonUtility.ToJson(offer.Value);
            // The key is the event ID as a string; LoadProfile parses it back with long.Parse.
            offerDictionary.BulkSet(offer.Key.ToString(), serialized);
        }
        offerDictionary.FinishBulk();

        KeyValueStorage.SetValue(s_lastSeenKey, m_lastSeenOffer);
        DKCLog.Log("Saving {0} offers", offerDictionary.Count);
    }



    /// <summary>
    /// Restores the state written by SaveProfile. The cache is cleared first, so the load replaces
    /// what is in memory rather than merging with it.
    /// </summary>
    public void LoadProfile()
    {
        DKCLog.Log("Loading Leaderboard");
        // int.MaxValue stands for "no best rank yet", so any real rank compares as better.
        m_previousCareerBestRank = (int)KeyValueStorage.GetValue(s_previousCareerBestKey, int.MaxValue);

        m_cachedOffers.Clear();
        DictionaryValue cached_offer_storage_dictionary;
        if (KeyValueStorage.TryGetKeyValue(s_savedOfferKeys, out cached_offer_storage_dictionary))
        {
            foreach (KeyValuePair<string, Value> kvp in cached_offer_storage_dictionary)
            {
                long event_id = long.Parse(kvp.Key);
                LeaderboardOfferEvent offer = JsonUtility.FromJson<LeaderboardOfferEvent>((string)kvp.Value);

                m_cachedOffers.Add(event_id, offer);
            }
        }
        m_lastSeenOffer = (string)KeyValueStorage.GetValue(s_lastSeenKey, string.Empty);

        DKCLog.Log("Loaded {0} offers ", m_cachedOffers.Count);
    }
    public void PostLoadProfile()
    {
    }
    #endregion

    /// <summary>
    /// A null user leaves the previous ID on the score entry unchanged.
    /// </summary>
    private void HandleLoginChanged(User user)
    {
        if (user != null)
        {
            m_userScore.id = user.PCubedID;
        }
    }

    #region Tasks

    /// <summary>
    /// Reacts only to the Events refresh step; the other steps are ignored.
    /// </summary>
    private void RefreshStepCompleted(OnlineServiceRefresher.RefreshStep step)
    {
        if (step == OnlineServiceRefresher.RefreshStep.Events)
        {
            PopulateWithEventsFromPCubed();
        }
    }

    /// <summary>
    /// Syncs local state with the PCubed event service. It rebuilds the current ID list, drops
    /// server events whose ID is no longer listed, prunes expired cached offers, and then queues a
    /// profile save.
    /// </summary>
    public void PopulateWithEventsFromPCubed()
    {
        LimitedTimeEventService event_service =
            ManagerCollection.Get<OnlineServiceManager>().GetPCubedService<LimitedTimeEventService>();

        List<LimitedTimeEvent> pcubed_events =
            new List<LimitedTimeEvent>(event_service.CurrentEvents.Values);

        m_pcubedEventRewards.Clear();
        for (int i = 0; i < pcubed_events.Count; ++i)
        {
            m_pcubedEventRewards.Add(pcubed_events[i].ID);
        }

        // Clear the match-up events that do not have a corresponding pcubed event
        for (int i = 0; i < m_serverEvents.Count; ++i)
        {
            if (!m_pcubedEventRewards.Contains(m_serverEvents[i].ID))
            {
                // Stepping i back after RemoveAt keeps the element that shifted into slot i from
                // being skipped.
                m_serverEvents.RemoveAt(i);
                --i;
            }
        }

        // save cleanup
        List<long> expired_offer_ids = new List<long>();
        // An offer is removed only if both conditions hold. For example, a last match-up 15 days
        // ago on an event that is no longer listed means removal, while the same age on a
        // still-listed event means the offer is kept. IDs are collected first because removing
        // from a Dictionary during foreach throws.
        foreach (var offerkvp in m_cachedOffers)
        {
            long eventid = offerkvp.Key;
            LeaderboardOfferEvent cachedOffer = offerkvp.Value;

            System.DateTime lastMatchTime = DKCTime.ToDateTime(cachedOffer.LastMatchUpTimeStamp);
            bool expired = (m_onlineServiceManager
                                  .GetPCubedService<TimeService>().ComputedCurrentServerTime - lastMatchTime).Days >= kMaxCachedOfferDays;
            if (!expired)
            {
                continue;
            }

            bool isCurrent = false;
            for (int i = 0; i < m_pcubedEventRewards.Count; ++i)
            {
                if (m_pcubedEventRewards[i] == eventid)
                {
                    isCurrent = true;
                    break;
                }
            }
            if (!isCurrent)
            {
                expired_offer_ids.Add(eventid);
            }
        }
        for (int i = 0; i < expired_offer_ids.Count; ++i)
        {
            m_cachedOffers.Remove(expired_offer_ids[i]);
        }


        Profile.Instance.QueueSave(this);
    }


    /// <summary>
    /// Unity calls this every frame while the component is enabled, so expiry is polled rather than
    /// scheduled.
    /// </summary>
    private void Update()
    {
        CheckForExpiredEvent();
    }

    /// <summary>
    /// Monitors the current event's time, when the current event is null we
    /// early out.
    /// <para>If the time is up, we incraese the refresh rate, and if the fire event</para>
    /// bool has not been fired before, we do so now. This should prevent spamming The OnTimeUp
    /// event.
    /// </summary>
    private void CheckForExpiredEvent()
    {
        // The FiredEventEnd flag is set only when there is a subscriber. With no subscriber, the
        // check keeps passing each frame until one appears.
        if (m_currentEvent != null && RemainingSecondsInCurrentEvent <= 0 && !m_currentEvent.FiredEventEnd && CurrentEventExpired != null)
        {
            CurrentEventExpired();

            m_currentEvent.FiredEventEnd = true;

            // We want to check for server data ASAP.
            OnlineServiceRefresher refresher = m_onlineServiceManager.Refresher;
            // The integer overload of Random.Range excludes its maximum, so the delay is between 5
            // and 30 inclusive.
            refresher.SetRefreshDelay(UnityEngine.Random.Range(5, 31));
        }
    }

    /// <summary>
    /// Picks the undisplayed event with the smallest end timestamp. For example, of two undisplayed
    /// events ending at 200 and 100, the one ending at 100 is chosen. When none qualifies, the
    /// current event stays null with ID -1 and no change event fires.
    /// </summary>
    public void SelectCurrentEvent()
    {
        m_currentEvent = null;
        m_currentEventID = -1;

        TopEmployeeEvent newestEvent = null;

        // Loop through all events to find the unread one
        // that closes soonest
        for (int i = 0; i < m_serverEvents.Count; ++i)
        {
            TopEmployeeEvent possibleEvent = m_serverEvents[i];
            bool unreadEvent = !possibleEvent.Displayed;
            bool newer = unreadEvent && (newestEvent == null || (possibleEvent.EventEndTimestamp < newestEvent.EventEndTimestamp));
            if (newer)
            {
                newestEvent = possibleEvent;
            }
        }

        if (newestEvent != null)
        {
            // The ID was reset to -1 just above, so SetCurrentEvent sees -1 as the previous ID and
            // raises CurrentEventChanged for any selected event whose ID is not -1.
            SetCurrentEvent(newestEvent);
            return;
        }
    }

    /// <summary>
    /// A null event clears the ID and returns before the user state is loaded or any event is
    /// raised.
    /// </summary>
    private void SetCurrentEvent(TopEmployeeEvent leaderboardEvent)
    {
        m_currentEvent = leaderboardEvent;

        int previousEventId = m_currentEventID;

        if (m_currentEvent == null)
        {
            m_currentEventID = -1;
            return;
        }
        else
        {
            m_currentEventID = leaderboardEvent.ID;
        }

        LoadUserStateFromEventData(leaderboardEvent);

        DKCLog.Log(string.Format("LeaderboardEventManager::SetCurrentEvent Event has changed Prev: {0}, Curr: {1}", previousEventId, m_currentEventID));
        UpdateBadge();
        if (previousEventId != m_currentEventID && CurrentEventChanged != null)
        {
            CurrentEventChanged();
        }
    }

    private bool DoesCurrentEventStillExist()
    {
        if (m_pcubedEventRewards.Count == 0)
        {
            return false;
        }

        for (int i = 0; i < m_pcubedEventRewards.Count; ++i)
        {
            if (m_pcubedEventRewards[i] == m_currentEventID)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Hands the raw request to the energy and store managers when they are registered, then merges
    /// each event in the response into m_serverEvents. Pending results that still lack reward data
    /// have their event IDs appended to the caller's list.
    /// </summary>
    private void ParseEventData(AsyncOperation<List<EventData>> operation,
                                ref List<long> eventIDsToRequestDataFor)
    {
        var energyManager = ManagerCollection.Get<EnergyManager>();
        if (energyManager != null)
        {
            energyManager.ParseEnergyRequest(operation.Request);
        }

        var store = ManagerCollection.Get<FomoStoreManager>();
        if (store != null)
        {
            store.ProcessStoreResponse(operation.Request);
        }

        List<EventData> eventDataList = operation.Data;
        for (int i = 0; i < eventDataList.Count; ++i)
        {
            EventData eventData = eventDataList[i];

            // Validate the payload is as expected
            if (eventData.lb == null)
            {
                MelriLor.Core.Log.Debug("Leaderboard response requires event_id and scores list");
                continue;
            }
            else if (eventData.lb.Count <= 3)
            {
                MelriLor.Core.Log.Debug("Leaderboard received for current event only has {0} scores", eventData.lb.Count);
            }
            else if (eventData.t == null)
            {
                MelriLor.Core.Log.Debug("Leaderboard response requires tiers");
                continue;
            }

            // Add the Event
            long eventId = eventData.id;

            TopEmployeeEvent leaderboardEvent = null;
            for (int j = 0; j < m_serverEvents.Count; ++j)
            {
                if (m_serverEvents[j].ID == eventId)
                {
                    leaderboardEvent = m_serverEvents[j];
                    break;
                }
            }

            if (leaderboardEvent == null)
            {
                leaderboardEvent = new TopEmployeeEvent();
                m_serverEvents.Add(leaderboardEvent);
            }

            leaderboardEvent.ParseEventData(eventData);

            // This was a result we expected
            TopEmployeeResult expectedResult = null;

            // The loop does not break, so if two pending results share an event ID, the later one
            // is used.
            for (int j = 0; j < m_pendingEventRewards.Count; ++j)
            {
                if (m_pendingEventRewards[j].EventID == leaderboardEvent.ID)
                {
                    expectedResult = m_pendingEventRewards[j];
                }
            }

            if (expectedResult != null)
            {
                expectedResult.SetEvent(leaderboardEvent, eventData.us);

                // The event ID goes into the caller's list so RetrieveEventResultsCoroutine can
                // request the missing rewards from PCubed.
                if (!expectedResult.HasReward)
                {
                    // We need to get this event's rewards
                    eventIDsToRequestDataFor.Add(expectedResult.EventID);
                }
            }
            else if (m_currentEvent != null && m_currentEvent.ID == eventId)
            {
                // Reloads the user's rank from the fresh entries only when no pending result
                // claimed this event.
                LoadUserStateFromEventData(leaderboardEvent);
                if (CurrentEventFullyLoaded != null)
                {
                    CurrentEventFullyLoaded();
                }
            }
        }
    }

    /// <summary>
    /// Resets the shared score and then copies rank, score and tier from the entry whose ID matches
    /// the logged-in user. If there is no match, the score stays cleared, but OnUserScoreChanged
    /// still fires.
    /// </summary>
    private void LoadUserStateFromEventData(TopEmployeeEvent lbEvent)
    {
        m_userScore.ClearScore();

        List<LeaderboardEntry> scores = lbEvent.LeaderboardEntries;
        // The user ID here comes from the AppServer user service, while HandleLoginChanged reads
        // the PCubed user service.
        long user_id = ManagerCollection.Get<OnlineServiceManager>().GetService<AppServer.UserService>().User.PCubedID;
        for (int i = 0; i < scores.Count; ++i)
        {
            LeaderboardEntry score = scores[i];

            if (score.id == user_id)
            {
                m_userScore.UpdateRankAndScore(score);

                int tier = lbEvent.GetTierForRank(score.rank).Tier;
                m_userScore.Tier = tier;
                m_userScore.IsLocalScore = true;

                // Alias and the u field are copied only when the shared entry has none yet, so
                // values set earlier are kept.
                if (m_userScore.alias == null)
                {
                    m_userScore.alias = score.alias;
                }
                if (m_userScore.u == null)
                {
                    m_userScore.u = score.u;
                }

                break;
            }
        }

        if (OnUserScoreChanged != null)
        {
            OnUserScoreChanged(m_userScore.Tier, m_userScore.rank);
        }
    }

    /// <summary>
    /// Fetches event data for leaderboard inbox messages, then requests PCubed rewards for results
    /// that still lack them. Each early exit clears the busy flag so the next caller's WaitUntil
    /// can proceed.
    /// </summary>
    public IEnumerator RetrieveEventResultsCoroutine()
    {
        yield return new WaitUntil(() => { return !m_isRetrievingResults; });
        // Coroutines run on Unity's main thread, so nothing can run between the WaitUntil
        // returning and this flag being set.
        m_isRetrievingResults = true;

        // Check the inbox for any reward announcements from the server
        List<IInboxMessage> rewardMessages = ManagerCollection.Get<InboxManager>().GetMessages(InboxMessageType.LeaderboardEvent);
        if (rewardMessages == null)
        {
            m_isRetrievingResults = false;
            yield break;
        }

        // Lets make sure we are still logged in
        OnlineServiceUser user = ManagerCollection.Get<OnlineServiceManager>().GetService<AppServer.UserService>().User;
        if (user == null)
        {
            DKCLog.Warning("Tried to get event results while not logged in to dedicated server");
            m_isRetrievingResults = false;
            yield break;
        }
        // We are now logged in to our dedicated server, and we have a leaderboard reward message in our inbox

        // Gather the ids we need to get data for
        List<long> eventIDsToRequestDataFor;
        if (!GatherDataRequests(rewardMessages, user.PCubedID, out eventIDsToRequestDataFor))
        {
            m_isRetrievingResults = false;
            yield break;
        }

        // Create the requests
        AsyncOperation<List<EventData>> operation = m_onlineServiceManager.GetService<EventService>().RefreshEvents(eventIDsToRequestDataFor);
        // If the operation fails, the missing-rewards list stays empty and the PCubed step below
        // is skipped.
        yield return operation;

        // Parse those results when complete
        var eventIDsWithMissingRewards = new List<long>();
        if (operation.IsSuccessful)
        {
            ParseEventData(operation, ref eventIDsWithMissingRewards);
        }
        // Continue on, if we have some event ids that are missing the rewards, try to get those too

        if (eventIDsWithMissingRewards.Count > 0)
        {
            List<AsyncPCubedOperation<LimitedTimeEventService.RankedRewardResult>> pcubedRequests;
            if (GatherPCubedRewards(eventIDsWithMissingRewards, out pcubedRequests))
            {
                for (int requestIndex = 0; requestIndex < pcubedRequests.Count; ++requestIndex)
                {
                    // The requests were all started in GatherPCubedRewards; this loop waits on
                    // them one after another.
                    yield return pcubedRequests[requestIndex].Wait();
                }
            }
        }

        m_isRetrievingResults = false;
    }

    /// <summary>
    /// Starts one ranked reward request for each pending result whose event ID is in the list and
    /// still present in CurrentEvents. Each request's result is routed to that result's
    /// ParsePCubedResult. Returns whether any request was started.
    /// </summary>
    private bool GatherPCubedRewards(List<long> eventIDs, out List<AsyncPCubedOperation<LimitedTimeEventService.RankedRewardResult>> pcubedRequests)
    {
        LimitedTimeEventService eventService = m_onlineServiceManager.GetPCubedService<LimitedTimeEventService>();
        pcubedRequests = new List<AsyncPCubedOperation<LimitedTimeEventService.RankedRewardResult>>(eventIDs.Count);

        for (int eventIDsOffset = 0; eventIDsOffset < eventIDs.Count; ++eventIDsOffset)
        {
            long eventID = eventIDs[eventIDsOffset];
            for (int i = 0; i < m_pendingEventRewards.Count; ++i)
            {
                TopEmployeeResult result = m_pendingEventRewards[i];
                if (result.EventID == eventID)
                {
                    LimitedTimeEvent limitedTimeEvent = null;
                    if (!eventService.CurrentEvents.TryGetValue((int)eventID, out limitedTimeEvent))
                    {
                        // Not in current events
                        continue;
                    }

                    // Get the rewards
                    AsyncPCubedOperation<LimitedTimeEventService.RankedRewardResult> request = eventService.GetRankedRewardData(limitedTimeEvent, result.ParsePCubedResult);
                    pcubedRequests.Add(request);
                }
            }
        }

        return pcubedRequests.Count > 0;
    }

    /// <summary>
    /// Collects the IDs of inbox events that are still current, for a data request. Only messages
    /// addressed to a user, whose event is not already pending, create a new TopEmployeeResult.
    /// Returns whether any ID was collected.
    /// </summary>
    private bool GatherDataRequests(List<IInboxMessage> leaderboardMessages, long userId, out List<long> eventIDsToRequestDataFor)
    {
        LimitedTimeEventService eventService = m_onlineServiceManager.GetPCubedService<LimitedTimeEventService>();
        eventIDsToRequestDataFor = new List<long>(leaderboardMessages.Count);

        for (int i = 0; i < leaderboardMessages.Count; ++i)
        {
            IInboxMessage message = leaderboardMessages[i];
            int eventID = message.EventID;

            LimitedTimeEvent limitedTimeEvent = null;
            if (!eventService.CurrentEvents.TryGetValue(eventID, out limitedTimeEvent))
            {
                continue;
            }

            // Go.
            eventIDsToRequestDataFor.Add(eventID);
            if (message.RecipientType != MelriLor.PCubed.Services.Message.MessageRecipientType.User)
            {
                continue;
            }

            if (m_pendingEventRewardIDs.Contains(eventID))
            {
                continue;
            }

            TopEmployeeResult result = new TopEmployeeResult(eventID, userId, message.TypedMessageID);
            m_pendingEventRewards.Add(result);
            m_pendingEventRewardIDs.Add(eventID);
        }

        return eventIDsToRequestDataFor.Count > 0;
    }

    #endregion

    #region Posting Attack Results
    /// <summary>
    /// Starts the coroutine on this component, so it stops if the component's GameObject is
    /// deactivated or destroyed.
    /// </summary>
    public void SubmitAttackResult(long eventId, long opponentId, int attackScore, int powerLevel, int defenderPower,
        int attackersKilled, int defendersKilled, int attackersTotal, int defendersTotal, int raidLocation, string avatarCharacterID)
    {
        StartCoroutine(SubmitAttackResultCoroutine(eventId, opponentId, attackScore,
            powerLevel, defenderPower, attackersKilled, defendersKilled, attackersTotal,
            defendersTotal, raidLocation, avatarCharacterID));
    }

    /// <summary>
    /// Posts an attack to the EventService. On success it awards keys for the returned stars,
    /// updates the shared score and the current leaderboard, forces a service refresh and saves
    /// immediately. The tracking call at the end runs whether or not the post succeeded.
    /// </summary>
    public IEnumerator SubmitAttackResultCoroutine(long eventId, long opponentId, int attackScore, int powerLevel, int defenderPower,
        int attackersKilled, int defendersKilled, int attackersTotal, int defendersTotal, int raidLocation, string avatarCharacterID)
    {
        var eventService = ManagerCollection.Get<OnlineServiceManager>().GetService<EventService>();
        int attackerLevel = ManagerCollection.Get<PlayerLevel>().DetermineLevel();

        var operation = eventService.UpdateScore(
            eventId, opponentId, attackScore, attackerLevel, powerLevel, defenderPower, attackersKilled, defendersKilled,
            attackersTotal, defendersTotal, raidLocation, avatarCharacterID);

        yield return StartCoroutine(operation.RetryableWait(true));

        if (!operation.IsSuccessful)
        {
            DKCLog.Warning("OnlineServiceManager: Failed to send attack result");
        }
        else
        {
            ManagerCollection.Get<SecurityScoreManager>().UploadUser(false);

            // Update stars
            EventService.UpdateScoreResult result = operation.Data;
            int stars = result.Stars;

            // Update score locally
            LeaderboardEntry newEntry = operation.Data.UserScore;
            // Keys, XP and any bonus popup are handled before the local score is updated, so
            // OnUserScoreChanged fires only after the popup has closed.
            yield return StartCoroutine(UpdateEnergyAndKeys(stars));
            LeaderboardTier tier = LeaderboardEventManagerUtilities.GetTierFromServerLeaderboardEntry(newEntry);

            newEntry.Tier = tier.Tier;
            m_userScore.UpdateRankAndScore(newEntry);
            if (OnUserScoreChanged != null)
            {
                OnUserScoreChanged(m_userScore.Tier, m_userScore.rank);
            }

            // Refreshes serverEvent data as well...
            long localUserId = ManagerCollection.Get<OnlineServiceManager>().GetService<AppServer.UserService>().User.PCubedID;
            bool existing = false;
            List<LeaderboardEntry> leaderboardEntries = CurrentEvent.LeaderboardEntries;
            for (int i = 0; i < leaderboardEntries.Count; ++i)
            {
                LeaderboardEntry score = leaderboardEntries[i];
                if (score.id == localUserId)
                {
                    // The leaderboard slot now refers to the shared m_userScore instance, so later
                    // in-place updates to that instance show in this list too.
                    leaderboardEntries[i] = m_userScore;
                    existing = true;
                }
            }
            if (!existing)
            {
                leaderboardEntries.Add(m_userScore);
            }

            // trim and re-sort entries
            CurrentEvent.SortAndTrimLeaderboard();

            // Trigger a profile server refresh in order to update the Event
            ManagerCollection.Get<OnlineServiceManager>().RefreshServicesImmediately();

            // Trigger an immediate save so we don't lose the victory SFX as well as anything else being saved.
            Profile.Instance.ProcessSaveQueueNow(false, false);
        }

        Tracking.FirePvpRaidScoreUpdated();
    }

    /// <summary>
    /// Adds the star count as keys, as attack stars in the wallet tagged with the current event ID,
    /// and as XP, but only while more keys can be earned. When max keys is reached without the
    /// bonus collected, it waits for the energy bonus popup to load and close.
    /// </summary>
    public IEnumerator UpdateEnergyAndKeys(int stars)
    {
        EnergyManager energy = ManagerCollection.Get<EnergyManager>();

        if (energy.CanEarnMoreKeys())
        {
            energy.AddKeys(stars);

            // track key wallet
            ManagerCollection.Get<StarManager>().AttackStarWallet.Add(stars, EconomyTracking.Context.PvP_Attack, m_currentEventID.ToString());
            ManagerCollection.Get<PlayerLevel>().AddXP(stars);

            if (!energy.HasCollectedBonus && energy.HasEarnedMaxKeys)
            {
                SceneTransitionManager sceneManager = ManagerCollection.Get<SceneTransitionManager>();
                yield return sceneManager.StartCoroutine(
                    sceneManager.LoadPopupAysnc(PopupType.EnergyBonus));

                EnergyBonusPopup popup = sceneManager.GetCurrentPopup<EnergyBonusPopup>();
                if (popup != null)
                {
                    yield return popup.WaitForClose();
                }
            }
        }

        // Waits one more frame before the caller's coroutine continues.
        yield return null;
    }

    #endregion //Posting Attack Results


    #region Defense Results

    private static void AssignSecondary<T>(ref List<T> main, ref List<T> secondary)
    {
        main.Clear();
        main.AddRange(secondary);
        secondary.Clear();

        List<T> swap = main;
        main = secondary;
        secondary = swap;
    }

    #endregion

    #region Defense Results
    /// <summary>
    /// Rebuilds the unread defense results from Raided inbox messages, pairing each with the
    /// current leaderboard entry whose ID equals the message's sender_id. The opponent is null when
    /// there is no match.
    /// </summary>
    public IEnumerator RetrieveDefenseResultsCoroutine()
    {
        yield return new WaitUntil(() => { return !m_isGettingDefenseResults; });
        m_isGettingDefenseResults = true;
        try
        {
            DKCLog.Debug("Getting results: " + m_unreadDefenseResults.Count);
            // Clearing first means each call replaces the list rather than appending to it.
            m_unreadDefenseResults.Clear();
            List<IInboxMessage> inboxMessages = ManagerCollection.Get<InboxManager>().GetMessages(InboxMessageType.Raided);
            for (int i = 0; i < inboxMessages.Count; i++)
            {
                IInboxMessage message = inboxMessages[i];

                // Scalability, we should come up with a better solution.  Right now we should get a list of up to 100 LeaderboardEntry's per event and only up to 9 events at a time.
                long senderId = -1;
                object o;
                if (message.Data.TryGetValue("sender_id", out o))
                {
                    // Convert.ToInt64 accepts any boxed numeric type or numeric string. A value it
                    // cannot convert throws, and the catch below handles it.
                    senderId = System.Convert.ToInt64(o);
                }

                LeaderboardEntry opponent = null;
                List<LeaderboardEntry> leaderboardEntries = CurrentEvent.LeaderboardEntries;
                for (int x = 0; x < leaderboardEntries.Count; ++x)
                {
                    LeaderboardEntry score = leaderboardEntries[x];
                    if (score.id == senderId)
                    {
                        opponent = score;
                        break;
                    }
                }

                // The sender ID stays -1 when the message has no sender_id.
                PvPDefenseResult result = new PvPDefenseResult(message, opponent);

                m_unreadDefenseResults.Add(result);
            }

            DKCLog.Debug("Got results: " + m_unreadDefenseResults.Count);
            m_isGettingDefenseResults = false;
            yield break;
        }
        catch (System.Exception e)
        {
            // Resetting the flag here keeps later calls from waiting forever after an exception.
            m_isGettingDefenseResults = false;
            DKCLog.Error(e);
        }
    }

    /// <summary>
    /// Starts the server reset without waiting for it, and clears the local list and notifies
    /// listeners straight away.
    /// </summary>
    public void MarkDefenseResultsAsRead()
    {
        StartCoroutine(m_onlineServiceManager.GetService<EventService>().ResetRaidedMessages());

        DKCLog.Debug("Cleared results: " + m_unreadDefenseResults.Count);
        m_unreadDefenseResults.Clear();

        if (DefenseResultsCleared != null)
        {
            DefenseResultsCleared();
        }
    }
    #endregion

    #region Reward Collection

    /// <summary>
    /// Claims one final leaderboard reward. It updates the career best, claims on the server and in
    /// the inbox, grants the chest, drops any cached offer used for it, and removes the event
    /// locally before selecting a new current event.
    /// </summary>
    public IEnumerator ClaimLeaderboardReward(TopEmployeeResult result)
    {
        var logstring = string.Format("Claiming LeaderboardReward for eventID {0} and current ID is {1}",
         result.Event.ID,
        (m_currentEvent == null) ? "?" : m_currentEvent.ID.ToString());
        DKCLog.Log(logstring);

        // For example, a stored best of 12 and a result rank of 5 give a new best of 5.
        if (result.UserScore.rank < m_previousCareerBestRank)
        {
            m_previousCareerBestRank = result.UserScore.rank;

            Profile.Instance.QueueSave(this);
        }

        int eventId = result.Event.ID;
        int messageId = result.RewardMessageID;


        IInboxMessage message = ManagerCollection.Get<InboxManager>().GetLeaderboardRewardMessage(eventId, messageId);
        // A missing or already read message ends the claim, so a repeated call grants nothing.
        if (message == null || message.IsRead)
        {
            yield break;
        }

        // Claim the server reward
        EventService eventService = ManagerCollection.Get<OnlineServiceManager>().GetService<EventService>();
        AsyncOperation<EventService.ClaimDailyRewardsResult> request = eventService.ClaimFinalReward(eventId);
        yield return request;

        if (!request.IsSuccessful)
        {
            yield break;
        }

        // Now mark this message as read and remove locally.
        bool claimed = ManagerCollection.Get<InboxManager>().ClaimMessage(message);

        // The server claim has already succeeded at this point; only the local inbox claim failed.
        if (!claimed)
        {
            yield break;
        }

        LeaderboardDailyReward finalReward = null;
        if (request.Data.DailyRewards != null && request.Data.DailyRewards.Count > 0)
        {
            // The server's first returned reward takes priority over the result's own FinalReward.
            finalReward = request.Data.DailyRewards[0];
        }
        else
        {
            finalReward = result.FinalReward;
        }

        // A true result means the chest was granted, so the offer cached for this event has been
        // used and can be removed.
        if (ProcessLeaderboardReward(finalReward.ChestID, eventId, finalReward.Tier, finalReward.Rank))
        {
            // If we processed the lb reward cached offer, it shouldn't be cached, lets delete it if it's there.
            if (m_cachedOffers.ContainsKey((long)eventId))
            {
                DKCLog.Log("Removing cached offer with eventID {0}", eventId);
                m_cachedOffers.Remove((long)eventId);
                Profile.Instance.QueueSave(this);
            }
        }

        // track mission
        ManagerCollection.Get<MissionManager>().Tracker.CompetedInLeaderBoard();

        // Remove the event so we dont redownload it
        m_pendingEventRewards.Remove(result);
        // The event's ID leaves the pending list here, so GatherDataRequests will add it again
        // only if a matching inbox message for the event still exists.
        m_pendingEventRewardIDs.Remove(eventId);
        for (int i = 0; i < m_serverEvents.Count; ++i)
        {
            if (m_serverEvents[i].ID == eventId)
            {
                m_serverEvents.RemoveAt(i);
                break;
            }
        }

        // Select new pending event
        SelectCurrentEvent();
    }

    /// <summary>
    /// Claims the current event's daily rewards on the server. Only a successful response with a
    /// reward list grants the rewards, clears the local unclaimed list and raises
    /// DailyRewardsClaimed; otherwise local state is left unchanged.
    /// </summary>
    public IEnumerator ClaimLeaderboardDailyRewards()
    {
        var logstring = string.Format("Claiming {0} Leaderboard DailyRewards for eventID {0} and current ID is {1}",
        m_currentEvent.UnclaimedDailyRewards.Stringify(),
        (m_currentEvent == null) ? "?" : m_currentEvent.ID.ToString());
        DKCLog.Log(logstring);

        // Claim the server reward
        EventService eventService = ManagerCollection.Get<OnlineServiceManager>().GetService<EventService>();
        AsyncOperation<EventService.ClaimDailyRewardsResult> request = eventService.ClaimDailyRewards(CurrentEventID);
        yield return request;

        if (request.IsSuccessful)
        {
            if (request.Data.DailyRewards != null)
            {
                List<LeaderboardDailyReward> rewards = request.Data.DailyRewards;

                // Give the rewards
                yield return ManagerCollection.Get<ChestRewardManager>().ObtainDailyRewardsRoutine(rewards, EconomyTracking.Context.PvP_Event, 0);

                // Cleared them
                m_currentEvent.ClearUnclaimedDailyRewards();
              
                if (DailyRewardsClaimed != null)
                {
                    DailyRewardsClaimed();
                }
            }
        }
    }

    /// <summary>
    /// Grants the chest for a final reward, attaching a limited-time offer for display when a
    /// cached offer matches the reward tier. Returns false, after reporting to Crashlytics, only
    /// when the chest cannot be made.
    /// </summary>
    public bool ProcessLeaderboardReward(string chestID, long lbEventID, int lbRewardTier, int lbRank )
    {
        Chest reward_chest = ManagerCollection.Get<ChestManager>().MakeChest(chestID);
        if (reward_chest == null)
        {
            Fabric.Crashlytics.Crashlytics.RecordCustomException("FailedToProcessRewardException", string.Format("Chest {0} does not exist", chestID), new System.Diagnostics.StackTrace(true));
            return false;
        }

        // We'll explicitly not track this offer as we only grab the offer data to show a nice looking popup, we want to rely on the server
        // time to track the unique offer
        LimitedTimeOffer chest_limited_time_offer = null;
        LeaderboardOfferEvent savedOldOfferEvent;
        if (m_cachedOffers.TryGetValue(lbEventID, out savedOldOfferEvent))
        {
            // The same event can have several leaderboard offers (lets not future proof this
            // we can assume for now)
            DKCLog.Log("Getting leaderboard data for eventID {0} IDs {1} LeaderboardIndexs {2}", lbEventID, savedOldOfferEvent.OfferEventIDs.Count, savedOldOfferEvent.OfferLeaderboardIndexs.Count);
            // Walks the paired lists by shared index. The first offer with a tier entry equal to
            // lbRewardTier wins, and the valid flag ends the outer loop.
            for (int i = 0; i < savedOldOfferEvent.OfferEventIDs.Count; ++i)
            {
                string eventId = savedOldOfferEvent.OfferEventIDs[i];
                int leaderboardIndex = savedOldOfferEvent.OfferLeaderboardIndexs[i];

                DKCLog.Log("ID {0} LeaderboardIndex {1}", eventId, leaderboardIndex);
                LimitedTimeOfferFactory.LeaderboardReward lbReward = ManagerCollection.Get<LimitedTimeOfferManager>().GetLeaderboardReward(eventId, leaderboardIndex);

                if (lbReward == null)
                {
                    // Offers that the LimitedTimeOfferManager cannot resolve are skipped.
                    continue;
                }


                bool valid = false;
                for (int j = 0; j < lbReward.RewardTierData.Count; ++j)
                {
                    LimitedTimeOfferDefinition.RewardTierData rewardTier = lbReward.RewardTierData[j];
                    if (rewardTier.TopEmployeeTier == lbRewardTier)
                    {
                        LimitedTimeOfferDefinition.EventInfo event_info = new LimitedTimeOfferDefinition.EventInfo();
                        event_info.RewardType = lbReward.RewardType;
                        event_info.RewardID = lbReward.RewardID;
                        chest_limited_time_offer = new LimitedTimeOffer().LoadForRewardUntracked(eventId, event_info);
                        // found a limited time offer no need to keep searching
                        valid = true;
                        break;
                    }
                }
                if (valid)
                {
                    break;
                }
            }

        }
        else
        {
            // With no cached entry for the event, the chest is still granted below, with no offer
            // attached.
            DKCLog.Log("Event {0} does not contain reward at tier {1} and rank {2}", lbEventID, lbRewardTier, lbRank);
        }

        // track final reward
        EconomyTracking.FinalLeaderboardRewardGained(reward_chest, lbRewardTier, EconomyTracking.Context.LeaderboardChest);

        // The offer can be null here, in which case the chest is granted without one.
        ManagerCollection.Get<ChestRewardManager>().ObtainChest(reward_chest, EconomyTracking.Context.PvP_Event, chest_limited_time_offer);
        return true;
    }

    #endregion

    // cache the offer when a pvp attack is done, because the server can send more then one offer that the client csn be bound to per pvp ID, we don't want
    // to pollute the local file so we validate against the timestamp below.
    // Also only reward this offer if it is scripted locally in a limited time offer template.
    public void OnPVPMatchUp()
    {
        // Records which limited-time offers are bound to the current event, together with the
        // server time. ProcessLeaderboardReward can then pick them up after the event has ended.
        DKCLog.Log("PVPMatchUp with leaderboardEventID " + m_currentEventID);

        LeaderboardOfferEvent offerEvent = null;
        // The entry is created or fetched before the event check below. If the event is missing or
        // over, an existing entry keeps its old lists and timestamp.
        if (!m_cachedOffers.TryGetValue(m_currentEventID, out offerEvent))
        {
            offerEvent = new LeaderboardOfferEvent();
            m_cachedOffers[m_currentEventID] = offerEvent;
            DKCLog.Log("Caching new offer for event {0}", m_currentEventID);
        }
        else
        {
            DKCLog.Log("Updating offer for event {0}", m_currentEventID);
        }

        TimeService timeService = m_onlineServiceManager.GetPCubedService<TimeService>();
        if ( m_currentEvent == null || m_currentEvent.EventEndTimestamp < timeService.ComputedCurrentServerTimeRaw)
        {
            return;
        }

        offerEvent.LastMatchUpTimeStamp = timeService.ComputedCurrentServerTimeRaw;
        // Both lists are cleared together and rebuilt from the offers current at this match-up, so
        // they stay the same length.
        offerEvent.OfferEventIDs.Clear();
        offerEvent.OfferLeaderboardIndexs.Clear();

        List<LimitedTimeOffer> lbOffers = ManagerCollection.Get<LimitedTimeOfferManager>().GetOffersForLeaderboard(m_currentEvent);
        DKCLog.Log("LimitedTimeOffers to bind {0} to event {1}", lbOffers.Count, m_currentEventID);

        for (int j = 0; j < lbOffers.Count; j++)
        {
            LimitedTimeOffer offer = lbOffers[j];

            // correctly only save offers that are timed with this pvp to give the LB rewards from, many LB offers exist at expired timestamps per eventID 
            // most are invalid here and are rejected
            if (!offerEvent.OfferEventIDs.Contains(offer.EventID))
            {
                // Offers with a negative index are rejected and logged with both end times instead
                // of being saved.
                if (offer.LeaderboardIndex < 0)
                {
                    var eventTimestamp = DKCTime.ToDateTime(m_currentEvent.EventEndTimestamp);
                    string eventdate = eventTimestamp.ToLongDateString() + "@" + eventTimestamp.ToLongTimeString();

                    string offerTimeStamp = offer.EndTime.ToLongDateString() + "@" + offer.EndTime.ToLongTimeString();

                    var logstring = string.Format("LeaderboardIndex: {0} < 0 for event {1} eventEnd {2} offerEnd {3}",
                    lbOffers[j].LeaderboardIndex,
                    lbOffers[j].EventID,
                    eventdate,
                    offerTimeStamp);

                    DKCLog.Warning(logstring);
                }
                else
                {
                    DKCLog.Log("LeaderboardIndex: Saving eventID {0} leaderboardindex {1}", offer.EventID, offer.LeaderboardIndex);
                    offerEvent.OfferEventIDs.Add(offer.EventID);
                    offerEvent.OfferLeaderboardIndexs.Add(offer.LeaderboardIndex);
                }
            }
            else
            {
                DKCLog.Log("Already saved EventID {0}", offer.EventID);
            }
        }
        DKCLog.Log("Cached Offer with {0} ids and {1} leaderboardIndex's", offerEvent.OfferEventIDs.Count, offerEvent.OfferLeaderboardIndexs.Count);
        Profile.Instance.QueueSave(this);
    }

    public List<LimitedTimeOfferFactory.LeaderboardReward> GetCurrentLeaderboardEventRewards()
    {
        return m_limitedTimeOfferManager.GetCurrentLeaderboardRewards();
    }

    #region Badges

    /// <summary>
    /// <para> Once the user sees the chest prizes view we set the most recent offer to clear the badge on the icon.</para>
    /// </summary>
    public void ClearBadge()
    {
        // Handles two cases. When there is no recent offer but a GUID is remembered, it is reset
        // to empty. When a recent offer with tournament rewards has a new GUID, that GUID is
        // remembered. Either case recomputes the badge, notifies listeners and queues a save;
        // otherwise nothing changes.
        LimitedTimeOffer mostRecentOffer = m_limitedTimeOfferManager.GetMostRecentOffer();
        if (mostRecentOffer == null && m_lastSeenOffer != string.Empty)
        {
            m_lastSeenOffer = string.Empty;
            UpdateBadge();
            BadgesChanged();
            Profile.Instance.QueueSave(this);
        }
        else if (mostRecentOffer != null && mostRecentOffer.GUID != m_lastSeenOffer && mostRecentOffer.HasTournamentRewards)
        {
            m_lastSeenOffer = mostRecentOffer.GUID;
            UpdateBadge();
            BadgesChanged();
            Profile.Instance.QueueSave(this);
        }
    }

    /// <summary>
    /// The badge shows when the most recent offer has tournament rewards and its GUID differs from
    /// the last one seen. This runs on offer updates, on each event change and after ClearBadge.
    /// </summary>
    private void UpdateBadge()
    {
        bool hasPrizesBadge = false;
        LimitedTimeOffer mostRecentOffer = m_limitedTimeOfferManager.GetMostRecentOffer();
        if (mostRecentOffer != null && mostRecentOffer.HasTournamentRewards && mostRecentOffer.GUID != m_lastSeenOffer)
        {
            //have tournament rewards, show badge
            hasPrizesBadge = true;
        }

        m_hasPrizesBadge = hasPrizesBadge;

    }
    public bool HasPrizesBadge { get { return m_hasPrizesBadge; } }

    #endregion
}
