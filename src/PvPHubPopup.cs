/*
 * Runs the PvP hub popup, which switches between the raid room, attacker picker, offline and
 * banned pages and keeps the leaderboard, prize tiers, event timer and two star chests in step
 * with the online services. Start picks the first page from connection and ban state and
 * subscribes HandleRefreshComplete to the service refresher. OnEnable schedules repeating timer
 * and event-status refreshes. Each completed refresh repopulates the event data and then, only
 * while the hub's raid room is showing, starts either the post-raid sequence or the event-results
 * flow. Long flows run as coroutines guarded by bool flags so only one of each runs at a time, and
 * the shared m_skip flag lets a tap fast-forward the current step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PvPHubPopup : Popup
{
    #region Inspector variables

    /// <summary>
    /// Selects which of the four page objects ShowPage activates. Invalid activates none of them
    /// and is the value held before the first ShowPage call.
    /// </summary>
    public enum Page
    {
        Invalid,
        RaidRoom,
        Offline,
        AttackerPicker,
        Banned
    }

    [Header("Pages")]
    [SerializeField] GameObject m_raidRoomPage = null;
    [SerializeField] GameObject m_attackerPickerPage = null;
    [SerializeField] GameObject m_offlinePage = null;
    [SerializeField] GameObject m_bannedPage = null;

    [Header("Top Employees Tab")]
    [SerializeField] GameObject m_topEmployeesTab = null;
    [SerializeField] GameObject m_topThreeContainer = null;
    [SerializeField] public LeaderboardEntryPopulator m_topEntry1 = null;
    [SerializeField] public LeaderboardEntryPopulator m_topEntry2 = null;
    [SerializeField] public LeaderboardEntryPopulator m_topEntry3 = null;
    [SerializeField] GameObject m_leaderboard = null;
    [SerializeField] LeaderboardEntryPopulator m_aboveEntry = null;
    [SerializeField] LeaderboardEntryPopulator m_belowEntry = null;
    [SerializeField] LeaderboardEntryPopulator m_localEntry = null;
    [SerializeField] GameObject m_noEvent = null;

    [Header("Prize Tiers Tab")]
    [SerializeField] GameObject m_prizeTiersTab = null;
    [SerializeField] Text m_prizeTierRankText = null;
    [SerializeField] SproingyScrollRect m_prizeTierScrollView = null;
    [SerializeField] Transform m_prizeTierContainer = null;
    [SerializeField] PrizeTierPopulator m_prizeTierTemplate = null;
    [SerializeField] GameObject m_prizeNoEvent = null;

    [Header("Title Bar")]
    [SerializeField] GameObject m_eventTimerContainer = null;
    [SerializeField] Text m_eventTimerText = null;

    [Header("Raiding Bar")]
    [SerializeField] GameObject m_raidingBar = null;

    [Header("Star Chests")]
    [SerializeField] StarChestPopulator m_raidChest = null;
    [SerializeField] StarChestPopulator m_defenseChest = null;

    [Header("Buttons")]
    [SerializeField] DKCButton m_startRaidButton = null;
    [SerializeField] DKCButton m_collectDefenseResultsButton = null;

    [Header("Attacker Select")]
    [SerializeField] RaiderPicker m_attackerPicker = null;

    [Header("Other")]
    [SerializeField] GameObject m_fullScreenDarkenator = null;
    [SerializeField] GameObject m_interactionBlocker = null;

    #endregion

    #region Private member variables

    /// <summary>
    /// Prize-tier rows cloned from m_prizeTierTemplate. RefreshPrizeTiers grows or shrinks this
    /// list to the current event's tier count and reuses the rows already built, so index i always
    /// shows tier list entry i.
    /// </summary>
    private List<PrizeTierPopulator> m_prizeTierPopulators = new List<PrizeTierPopulator>();

    private bool m_lookForNewEvent = false;
    /// <summary>
    /// Each of these flags is set true when its coroutine starts and false when it ends. The
    /// matching Start or Show method checks the flag, so a second call while the coroutine runs
    /// does nothing.
    /// </summary>
    private bool m_postRaidSequence = false;
    private bool m_displayEventResults = false;
    private bool m_showDefenseResults = false;
    private bool m_checkingForUnopenedAttackChest = false;

    /// <summary>
    /// Bit mask of chest types whose DisplayChestCoroutine is running, with bit 1 &lt;&lt;
    /// (int)type per type; for example, type value 1 uses bit 2. A second display request for a
    /// type whose bit is set ends at once.
    /// </summary>
    private int m_displayChestRunningFor = 0;
    private GameObject m_previousTab = null;
    private GameObject m_currentTab = null;
    private Page m_currentPage = Page.Invalid;
    /// <summary>
    /// Set by SkipResultsSequenceStep. The sequences reset it before each step and check it after
    /// every yielded frame, so one tap skips only the step in progress.
    /// </summary>
    private bool m_skip = false;
    /// <summary>
    /// Last second count written to the timer text. Starting at -1 makes the first RefreshTimer
    /// call write the text, because the clamped remaining time is never below 0.
    /// </summary>
    private int m_displayedEventTimerSeconds = -1;
    /// <summary>
    /// Sticky no-event state. It is fed back into ShouldShowNoEventStatus so the placeholder, once
    /// shown, stays up during later refreshes until an event exists.
    /// </summary>
    private bool m_showingNoEventStatus = false;

    #endregion

    public Page CurrentPage { get { return m_currentPage; } }
    public RaiderPicker RaiderPicker { get { return m_attackerPicker; } }

    #region Mono methods

    public void Start()
    {
        // Reset so the next RefreshTimer writes the text even if the seconds match the last value
        // shown.
        m_displayedEventTimerSeconds = -1;

        if (App.OnlineServiceManager.IsInternetConnected(true))
        {
            if (!App.OnlineServiceManager.IsDedicatedServerConnected())
            {
                App.AttemptReconnect();
            }

            if (!App.OnlineServiceManager.Banned)
            {
                // Neutral start state: neighbour entries hidden, raid button disabled until an
                // event with time left is found, and no rank shown until prize tiers load.
                m_aboveEntry.Hide();
                m_belowEntry.Hide();
                m_startRaidButton.SetState(DKCButton.ButtonStates.Disabled);
                m_prizeTierRankText.SetLocalisedText("PVP_HUB_NORANK");
                BlockInteraction(false);
                ShowTab(m_topEmployeesTab);

                // Fills the pages at once from the data already held instead of waiting for the
                // next refresher event.
                HandleRefreshComplete();

                // While an attack result is still being sent, PostRaidSequenceCoroutine waits for
                // the send and then tries the attack chest itself, so the check is left out here.
                if (!App.OnlineServiceManager.IsSendingAttackResult())
                {
                    StartCheckForUnopenedAttackChest();
                }
            }
            else
            {
                ShowPage(Page.Banned);
            }
        }
        else
        {
            ShowPage(Page.Offline);
        }

        // Subscribed in every branch, including offline and banned, so a later refresh can still
        // move the popup to the offline page. OnDestroy removes the handler.
        App.OnlineServiceManager.Refresher.RefreshComplete += this.HandleRefreshComplete;
        App.OnlineServiceManager.ConsiderRefreshingServices();
    }

    public void OnEnable()
    {
        // The timer updates every 0.5 s after a 1 s delay, and event status every 10 s after 5 s.
        // OnDisable cancels both, so a hidden popup does not poll.
        this.InvokeRepeating("RefreshTimer", 1f, 0.5f); // Refresh the displayed timer
        this.InvokeRepeating("RefreshEventStatus", 5f, 10f);
    }

    public void OnDisable()
    {
        this.CancelInvoke("RefreshTimer");
        this.CancelInvoke("RefreshEventStatus");
    }

    public void OnDestroy()
    {
        App.OnlineServiceManager.Refresher.RefreshComplete -= this.HandleRefreshComplete;
    }

    /// <summary>
    /// Checked every frame. StartPostRaidSequence ignores calls while a sequence is already
    /// running, so repeated true results start only one.
    /// </summary>
    public void Update()
    {
        if (App.OnlineServiceManager.ShouldDoPostRaidSequence())
        {
            StartPostRaidSequence();
        }
    }

    #endregion

    /// <summary>
    /// Left out while the defense results or the post-raid sequence are playing, so the
    /// tournament-results popups do not overlap those flows.
    /// </summary>
    public override void Refresh()
    {
        if (!m_showDefenseResults && !m_postRaidSequence)
            StartDisplayEventResults();
    }

    #region Back

    /// <summary>
    /// Returns true when the press was used here (leaving the picker for the raid room) and false
    /// to let the caller handle it.
    /// </summary>
    public override bool BackPressed()
    {
        if (m_currentPage == Page.AttackerPicker)
        {
            RaiderPickerBackClicked();
            return true;
        }

        return false;
    }

    #endregion

    #region Logic

    public void StartPostRaidSequence()
    {
        if (!m_postRaidSequence)
            StartCoroutine(PostRaidSequenceCoroutine());
    }

    /// <summary>
    /// Always forces the raid room page first. A tab other than the two known ones hides both. The
    /// prize tiers are rebuilt each time their tab is opened.
    /// </summary>
    public void ShowTab(GameObject tab)
    {
        ShowPage(Page.RaidRoom);

        m_topEmployeesTab.SetActive(tab == m_topEmployeesTab);
        m_prizeTiersTab.SetActive(tab == m_prizeTiersTab);
        if (tab == m_prizeTiersTab)
        {
            RefreshPrizeTiers();
        }
    }

    /// <summary>
    /// Exactly one page object is active afterwards, or none for Invalid, and m_currentPage records
    /// the choice for RefreshTimer and BackPressed.
    /// </summary>
    public void ShowPage(Page page)
    {
        m_raidRoomPage.SetActive(page == Page.RaidRoom);
        m_attackerPickerPage.SetActive(page == Page.AttackerPicker);
        m_offlinePage.SetActive(page == Page.Offline);
        m_bannedPage.SetActive(page == Page.Banned);

        m_currentPage = page;
    }

    public void StartRaidClicked()
    {
        StartCoroutine(StartRaidCoroutine());
    }

    /// <summary>
    /// With raids already active, the conflict popup is loaded and awaited. conflict stays true
    /// unless the player confirmed continuing, and it also stays true if the popup could not be
    /// found, so the picker is only shown after an explicit confirm or when no raids were active.
    /// </summary>
    private IEnumerator StartRaidCoroutine()
    {
        bool conflict = false;
        if (App.RaidManager.ActiveRaidsCount() > 0)
        {
            conflict = true;

            var sceneManager = App.SceneManager;
            yield return sceneManager.StartCoroutine(sceneManager.LoadPopupAysnc(PopupType.PvPConflict));

            var popup = sceneManager.GetCurrentPopup<PVPConflictPopup>();
            if (popup != null)
            {
                yield return popup.WaitForClose();
                conflict = !popup.ContinueConfirmed;
            }
        }
        if (!conflict)
        {
            // Active raids will be moved into the character offline state if the player confirmed continuing (on the conflict popup).
            App.RaidManager.PostponeActiveRaids();
            m_attackerPicker.Populate();
            ShowPage(Page.AttackerPicker);
        }
    }



    public void RaiderPickerBackClicked()
    {
        ShowPage(Page.RaidRoom);
    }

    public void RaiderPickerReadyClicked()
    {
        StartCoroutine(RaiderPickerReadyClickedCoroutine());
    }

    /// <summary>
    /// Liveness is checked twice: once to decide whether to offer the revive popup, and again after
    /// it closes, since the party may still contain dead members. Raiding only starts when every
    /// picked character is alive. An empty pick list counts as no dead and goes straight to
    /// GoRaiding.
    /// </summary>
    private IEnumerator RaiderPickerReadyClickedCoroutine()
    {
        bool anyDead = false;

        List<Character> selected = m_attackerPicker.Picked;
        for (int a = 0; a < selected.Count; ++a)
        {
            if (!selected[a].IsAlive())
            {
                anyDead = true;
                break;
            }
        }

        if (anyDead)
        {
            var sceneManager = App.SceneManager;
            yield return sceneManager.StartCoroutine(sceneManager.LoadPopupAysnc(PopupType.PvPReviveParty));

            var popup = sceneManager.GetCurrentPopup<RevivePartyPopup>();
            if (popup != null)
            {
                popup.Populate(selected);
                yield return popup.WaitForClose();
            }

            // Waits one more frame after the revive popup closes before the liveness check runs
            // again.
            yield return 0;
        }

        anyDead = false;
        for (int a = 0; a < selected.Count; ++a)
        {
            if (!selected[a].IsAlive())
            {
                anyDead = true;
                break;
            }
        }

        if (!anyDead)
        {
            // The popup closes only if the attack raid manager reports Raiding afterwards.
            // Otherwise it stays on the picker page.
            yield return App.OnlineServiceManager.GoRaiding(m_attackerPicker.Picked);

            if (App.OnlineServiceManager.AttackRaidManager.CurrentState == PVPAttackRaidManager.State.Raiding)
            {
                Close();
            }
        }
    }

    /// <summary>
    /// Buys the hub's key chest, RaidChestManager's current one, for raid keys; without enough
    /// keys the not-enough-keys popup shows instead.
    /// </summary>
    public void KeyChestClicked()
    {
        RaidChestManager chests = App.Get<RaidChestManager>();
        if (chests.CanAffordPurchase())
        {
            // The purchase coroutine runs on this popup, so Unity stops it if the popup is
            // disabled or destroyed first.
            StartCoroutine(chests.PurchaseChestRoutine(chests.CurrentChest));
        }
        else
        {
            App.SceneManager.ShowPopup(PopupType.NotEnoughRaidKeys);
        }
    }

    /// <summary>
    /// Only the sequences' polling reacts to this. With no sequence running, the flag stays set
    /// until the next step resets it.
    /// </summary>
    public void SkipResultsSequenceStep()
    {
        m_skip = true;
    }

    /// <summary>
    /// Both chests refresh in parallel. DisplayChestCoroutine's running mask drops a request for a
    /// type that is already being displayed.
    /// </summary>
    public void RefreshDisplayedChests()
    {
        StartCoroutine(DisplayChestCoroutine(m_raidChest, App.Get<StarManager>().AttackStarWallet, PvPChestType.Attack));
        StartCoroutine(DisplayChestCoroutine(m_defenseChest, App.Get<StarManager>().DefenseStarWallet, PvPChestType.Defense));
    }

    private void Darkenate(bool enable)
    {
        m_fullScreenDarkenator.SetActive(enable);
    }

    private void BlockInteraction(bool enable)
    {
        m_interactionBlocker.SetActive(enable);
    }

    /// <summary>
    /// Order: wait for the attack result to finish sending, refresh the leaderboard, fill the raid
    /// chest, wait for its animation, then try to open the attack chest for the local tier. Input
    /// stays blocked until the chest attempt.
    /// </summary>
    private IEnumerator PostRaidSequenceCoroutine()
    {
        DKCLog.Debug("PvPHubPopup: PostRaidSequenceCoroutine");

        m_postRaidSequence = true;
        BlockInteraction(true);

        // Screen darkened only when there is a send to wait for. The later Darkenate(false) runs
        // either way.
        if (App.OnlineServiceManager.IsSendingAttackResult()) // prevent these from being out of sync
        {
            Darkenate(true);
            while (App.OnlineServiceManager.IsSendingAttackResult())
            {
                yield return 0;
            }
        }
        Darkenate(false);

        m_skip = false;
        // The inner coroutine is stepped by hand, yielding its Current so its waits still apply.
        // On a skip, the rest of the enumerator is handed to StartCoroutine so it still finishes
        // on its own while this sequence moves on.
        IEnumerator operation = RefreshLeaderboardEntriesCoroutine();
        while (operation.MoveNext())
        {
            yield return operation.Current;
            if (m_skip)
            {
                StartCoroutine(operation);
                break; // allow the coroutine to continue running
            }
        }

        m_skip = false;
        // Same stepping pattern for the attack chest fill, with m_skip reset first so the earlier
        // tap does not skip this step too.
        operation = DisplayChestCoroutine(m_raidChest, App.Get<StarManager>().AttackStarWallet, PvPChestType.Attack);
        while (operation.MoveNext())
        {
            yield return operation.Current;
            if (m_skip)
            {
                StartCoroutine(operation);
                break; // allow the coroutine to continue running
            }
        }

        m_skip = false;
        // Wait for the chest animation to finish, but could be skipped by pressing on the star chest
        while (m_raidChest.IsAnimating())
        {
            yield return 0;
            if (m_skip)
            {
                // Skipping jumps the chest to its final state rather than just stopping the wait.
                m_raidChest.FinishAnimation();
                break;
            }
        }

        // Short pause after a natural finish. A skipped animation moves on at once.
        if (!m_skip)
        {
            yield return new WaitForSeconds(0.1f);
        }

        BlockInteraction(false);

        // The chest attempt finishes before the services are told the sequence is done.
        // m_postRaidSequence is cleared last, so Update cannot start a second run while this one
        // is still inside the attempt.
        yield return StartCoroutine(AttemptToOpenAttackChestCoroutine(LeaderboardEventManagerUtilities.GetLocalPlayerCurrentTierID()));

        App.OnlineServiceManager.PostRaidSequenceDone();
        m_postRaidSequence = false;

        DKCLog.Debug("PvPHubPopup: Finished PostRaidSequenceCoroutine");
    }

    public void ShowDefenseResults()
    {
        if (!m_showDefenseResults)
            StartCoroutine(ShowDefenseResultsCoroutine());
    }

    /// <summary>
    /// Shows the defense results popup, then fills the defense chest and waits for its animation
    /// (both skippable), then tries to buy the defense chest from defense stars.
    /// </summary>
    private IEnumerator ShowDefenseResultsCoroutine()
    {
        DKCLog.Debug("PvPHubPopup: ShowDefenseResultsCoroutine");

        m_showDefenseResults = true;

        var sceneManager = App.SceneManager;
        yield return sceneManager.StartCoroutine(sceneManager.LoadPopupAysnc(PopupType.PvPDefenseResults));

        var popup = sceneManager.GetCurrentPopup<DefenseResultsPopup>();
        if (popup != null)
        {
            // The collect button is hidden while the results popup is open.
            this.m_collectDefenseResultsButton.gameObject.SetActive(false);
            yield return popup.WaitForClose();
            this.m_collectDefenseResultsButton.gameObject.SetActive(false);
        }

        // Input is blocked only for the chest fill and animation, after the results popup has
        // closed.
        BlockInteraction(true);

        m_skip = false;
        {
            // Same hand-stepped pattern as the post-raid sequence: on a skip the fill keeps
            // running as its own coroutine.
            var operation = DisplayChestCoroutine(m_defenseChest, App.Get<StarManager>().DefenseStarWallet, PvPChestType.Defense);
            while (operation.MoveNext())
            {
                yield return operation.Current;
                if (m_skip)
                {
                    StartCoroutine(operation);
                    break; // allow the coroutine to continue running
                }
            }
        }

        m_skip = false;
        // Wait for the chest animation to finish, but could be skipped by pressing on the star chest
        while (m_defenseChest.IsAnimating())
        {
            yield return 0;
            if (m_skip)
            {
                m_defenseChest.FinishAnimation();
                break;
            }
        }

        BlockInteraction(false);

        // Runs at once, without waiting; it spends defense stars only if the wallet can pay.
        AttemptToOpenDefenseChest();

        m_showDefenseResults = false;

        DKCLog.Debug("PvPHubPopup: Finished ShowDefenseResultsCoroutine");
    }

    /// <summary>
    /// Shows a spinner while leaderboards are loading, then fills the chest from the wallet. With
    /// no event the chest is null. Otherwise it is the chest of the given type for the local
    /// player's current tier. The running bit is set on entry and cleared at the end.
    /// </summary>
    private IEnumerator DisplayChestCoroutine(StarChestPopulator populator, StarWallet wallet, PvPChestType type)
    {
        // Allow nesting of chest types, but not multiple starts of the same type
        int bit = 1 << (int)type;
        if ((m_displayChestRunningFor & bit) != 0)
        {
            yield break;
        }
        m_displayChestRunningFor |= bit;

        int tier = 0;

        if (GettingLeaderboards())
        {
            populator.ShowSpinner();
            yield return new WaitWhile(() => GettingLeaderboards());
        }

        if (ShouldShowNoEventStatus())
        {
            populator.Populate(wallet, null);
        }
        else
        {
            tier = LeaderboardEventManagerUtilities.GetLocalPlayerCurrentTierID();

            Chest chest = App.ChestManager.GetChestForLeaderboardTier(tier, type);
            populator.Populate(wallet, chest);
        }

        m_displayChestRunningFor &= ~bit;
    }

    void RefreshLeaderboardEntries()
    {
        StartCoroutine(RefreshLeaderboardEntriesCoroutine());
    }

    /// <summary>
    /// The local entry is filled twice: first from the cached score while the other entries show
    /// spinners, then again once loading ends. The top three and the full list come from the
    /// service's current leaderboard entries.
    /// </summary>
    private IEnumerator RefreshLeaderboardEntriesCoroutine()
    {
        if (GettingLeaderboards())
        {
            m_localEntry.Populate(ManagerCollection.Get<LeaderboardEventManager>().UserScore);
            m_aboveEntry.ShowSpinner();
            m_belowEntry.ShowSpinner();
            m_topEntry1.ShowSpinner();
            m_topEntry2.ShowSpinner();
            m_topEntry3.ShowSpinner();

            yield return new WaitWhile(() => GettingLeaderboards());
        }

        var localScore = ManagerCollection.Get<LeaderboardEventManager>().UserScore;
        m_localEntry.Populate(localScore);

        // A rank of 0 or below means the player has no place on the board, so there are no
        // neighbours to show.
        if (localScore.rank > 0) // if they're actually on the leaderboard
        {
            AppServer.LeaderboardEntry above, below;
            // Each neighbour is shown only if the service returned one. For example, the
            // top-ranked player gets a null above and shows only the entry below.
            App.OnlineServiceManager.GetEntriesAroundPlayerInCurrentEvent(out above, out below);

            if (above != null)
            {
                m_aboveEntry.Show();
                m_aboveEntry.Populate(above);
            }
            else
            {
                m_aboveEntry.Hide();
            }

            if (below != null)
            {
                m_belowEntry.Show();
                m_belowEntry.Populate(below);
            }
            else
            {
                m_belowEntry.Hide();
            }
        }
        else
        {
            // Hide the above/below if not on the leaderboard
            m_aboveEntry.Hide();
            m_belowEntry.Hide();
        }

        var leaderboard = App.OnlineServiceManager.LeaderboardEntries;
        PopulateTopThree(leaderboard, m_topEntry1, m_topEntry2, m_topEntry3);
        m_leaderboard.GetComponent<LeaderboardPopulator>().Populate(leaderboard);
    }


    /// <summary>
    /// Fills the three podium slots from leaderboard indexes 0 to 2 and hides slots with no entry.
    /// For example, a two-entry list shows entry1 and entry2 and hides entry3, and an empty list
    /// hides all three. Static and public so other popups can reuse it.
    /// </summary>
    public static void PopulateTopThree(List<AppServer.LeaderboardEntry> leaderboard, LeaderboardEntryPopulator entry1, LeaderboardEntryPopulator entry2, LeaderboardEntryPopulator entry3)
    {
        if (leaderboard.Count > 0)
        {
            entry1.gameObject.Show();
            entry1.Populate(leaderboard[0]);
        }
        else
        {
            entry1.gameObject.Hide();
        }

        if (leaderboard.Count > 1)
        {
            entry2.gameObject.Show();
            entry2.Populate(leaderboard[1]);
        }
        else
        {
            entry2.gameObject.Hide();
        }

        if (leaderboard.Count > 2)
        {
            entry3.gameObject.Show();
            entry3.Populate(leaderboard[2]);
        }
        else
        {
            entry3.gameObject.Hide();
        }
    }

    /// <summary>
    /// Does nothing to the rows when there is no current event or tier list, but always updates the
    /// rank text. Rows are rebuilt with final, current and daily rewards, and the local player's
    /// tier is marked.
    /// </summary>
    private void RefreshPrizeTiers()
    {
        TopEmployeeEvent currentEvent = ManagerCollection.Get<LeaderboardEventManager>().CurrentEvent;
        if (currentEvent != null)
        {
            List<LeaderboardTier> tiers = currentEvent.Tiers;

            if (tiers != null)
            {
                int localPlayerTierID = LeaderboardEventManagerUtilities.GetLocalPlayerCurrentTierID();

                int tierAmount = tiers.Count;

                // Adds rows until the count matches the tier count. For example, 3 existing rows
                // and 5 tiers adds rows 3 and 4.
                for (int i = m_prizeTierPopulators.Count; i < tierAmount; ++i)
                {
                    PrizeTierPopulator prizers = Instantiate(m_prizeTierTemplate);
                    prizers.transform.SetParent(m_prizeTierContainer, false);

                    m_prizeTierPopulators.Add(prizers);
                }

                // Removes extra rows from the end backwards, so RemoveAt does not shift the
                // indexes still to be visited.
                for (int i = m_prizeTierPopulators.Count - 1; i >= tierAmount; --i)
                {
                    Destroy(m_prizeTierPopulators[i].gameObject);
                    m_prizeTierPopulators.RemoveAt(i);
                }


                for (int i = 0; i < tierAmount; ++i)
                {
                    LeaderboardTier tier = tiers[i];

                    m_prizeTierPopulators[i].Populate(tier, currentEvent.GetFinalRewardForTier(tier.Tier), ManagerCollection.Get<LeaderboardEventManager>().GetCurrentLeaderboardEventRewards(), currentEvent.GetDailyRewardForTier(tier.Tier));
                    m_prizeTierPopulators[i].SetCurrentTier(tier.Tier == localPlayerTierID);
                }

                // Target position is 1 - (tier - 1) / tierCount, clamped to 0..1. For example,
                // with 5 tiers, tier 1 gives 1, tier 3 gives 0.6, and tier 0 gives 1.2, clamped to
                // 1.
                StartCoroutine(AutoScroll(Mathf.Clamp01(1f - ((localPlayerTierID - 1f) / (float)tierAmount))));
            }
        }

        // The rank comes from the cached user score. Ranks of 0 or below show the no-rank text.
        AppServer.LeaderboardEntry playerScore = ManagerCollection.Get<LeaderboardEventManager>().UserScore;
        if (playerScore.rank > 0)
        {
            m_prizeTierRankText.SetLocalisedText("PVP_TIER_RANK", playerScore.rank.ToString());
        }
        else
        {
            m_prizeTierRankText.SetLocalisedText("PVP_HUB_NORANK");
        }
    }

    /// <summary>
    /// Eases from the current position to the target over 0.1 s of unscaled time, so it still runs
    /// when timeScale is 0. With 0.04 s frames, t goes 0.4, 0.8, 1.2, so it takes three steps. The
    /// final line makes sure the exact target is set.
    /// </summary>
    private IEnumerator AutoScroll(float normalisedPosition)
    {
        yield return 0; // Wait a frame for the layout to rebuild

        const float interpTime = 0.1f;
        float timeElapsed = 0f;

        float startPosition = m_prizeTierScrollView.verticalNormalizedPosition;

        while (timeElapsed < interpTime)
        {
            timeElapsed += Time.unscaledDeltaTime;
            float t = timeElapsed / interpTime;

            m_prizeTierScrollView.verticalNormalizedPosition = Mathf.SmoothStep(startPosition, normalisedPosition, t);

            yield return 0;
        }

        m_prizeTierScrollView.verticalNormalizedPosition = normalisedPosition;
    }

    /// <summary>
    /// Runs only while the raid room page is showing. A negative remaining time is shown as 0, for
    /// example -30 becomes 0, and the text and raid button change only when the whole-second value
    /// changes.
    /// </summary>
    void RefreshTimer()
    {
        if (m_currentPage == Page.RaidRoom) // only refresh when the page is shown
        {
            int remaining = ManagerCollection.Get<LeaderboardEventManager>().RemainingSecondsInCurrentEvent;
            remaining = Mathf.Max(0, remaining); // clamp to 0 - hide negatives until we get the next event
            if (remaining != m_displayedEventTimerSeconds) // only update if we have to, to avoid garbage allocs every frame
            {
                m_displayedEventTimerSeconds = remaining;

                if (remaining >= 0)
                {
                    m_eventTimerText.text = TimeFormatter.TimeToString(remaining);
                }
                else
                {
                    m_eventTimerText.text = TimeFormatter.TimeToString(0);
                    App.OnlineServiceManager.ConsiderRefreshingServices();
                }

                // The raid button is re-evaluated with each timer change, so it becomes disabled
                // when the count reaches 0.
                m_startRaidButton.SetState(CanStartRaid() ? DKCButton.ButtonStates.Normal : DKCButton.ButtonStates.Disabled);
            }
        }
    }

    /// <summary>
    /// Swaps between the no-event placeholders and the event content on both tabs and the title
    /// bar, using the sticky m_showingNoEventStatus state. The raid button is updated every time,
    /// even when the status has not changed.
    /// </summary>
    void RefreshEventStatus()
    {
        m_showingNoEventStatus = ShouldShowNoEventStatus(m_showingNoEventStatus);
        m_noEvent.SetActive(m_showingNoEventStatus);
        m_prizeNoEvent.SetActive(m_showingNoEventStatus);
        m_prizeTierContainer.gameObject.SetActive(!m_showingNoEventStatus);
        m_topThreeContainer.SetActive(!m_showingNoEventStatus);

        if (m_showingNoEventStatus)
        {
            // Do a full refresh-type thing to clear these out, if we don't have an event
            m_aboveEntry.Hide();
            m_belowEntry.Hide();
        }

        m_eventTimerContainer.SetActive(!m_showingNoEventStatus);
        m_startRaidButton.SetState(CanStartRaid() ? DKCButton.ButtonStates.Normal : DKCButton.ButtonStates.Disabled);
    }

    /// <summary>
    /// Offline at refresh time moves the popup to the offline page. Otherwise the data is
    /// repopulated, and any exception is logged and swallowed so the results flows below still get
    /// a chance to start.
    /// </summary>
    void HandleRefreshComplete()
    {
        if (App.OnlineServiceManager.IsInternetConnected(true))
        {
            DKCLog.Debug("PvPHubPopup: HandleRefreshComplete");

            try
            {
                RefreshCurrentEventData();

                List<PvPDefenseResult> defenseResults = ManagerCollection.Get<LeaderboardEventManager>().UnreadDefenseResults;
                // The collect button appears, in its call-to-action state, only while there are
                // unread defense results.
                bool showDefenseResultsButton = defenseResults.Count > 0;
                this.m_collectDefenseResultsButton.gameObject.SetActive(showDefenseResultsButton);
                if (showDefenseResultsButton)
                {
                    m_collectDefenseResultsButton.SetState(DKCButton.ButtonStates.CTA);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            // If raid room is not active, ignore all this stuff, wait until raid room popup is open and up-to-date
            if (App.SceneManager.CurrentPopupOrSectionType == PopupType.PvPHub && m_raidRoomPage.activeInHierarchy)
            {
                if (App.OnlineServiceManager.ShouldDoPostRaidSequence()) // raid results are more important than finished event results, since we can't go raiding while the results sequence is playing
                {
                    StartPostRaidSequence();
                }
                else
                {
                    StartDisplayEventResults();
                }
            }
        }
        else
        {
            ShowPage(Page.Offline);
        }
    }

    /// <summary>
    /// Status runs first so the placeholders match the event state, and the timer is written right
    /// away instead of waiting up to 0.5 s. The chest and leaderboard refreshes start coroutines
    /// that may still be waiting for leaderboards after this returns.
    /// </summary>
    private void RefreshCurrentEventData()
    {
        RefreshEventStatus();
        RefreshTimer(); // Populates the displayed timer immediately, so hours/days, etc are correct
        RefreshDisplayedChests();
        RefreshLeaderboardEntries();
        RefreshPrizeTiers();
    }

    void StartDisplayEventResults()
    {
        if (!m_displayEventResults)
        {
            StartCoroutine(DisplayEventResultsCoroutine());
        }
    }

    /// <summary>
    /// Shows each pending tournament result in turn: the results popup, then a claim of its
    /// rewards, then waiting for any chest-open screen. Before each result it checks the hub raid
    /// room is still up, and stops if not. Results that are null, not ready or already displayed
    /// are passed over.
    /// </summary>
    private IEnumerator DisplayEventResultsCoroutine()
    {
        m_displayEventResults = true;
        DKCLog.Debug("PvPHubPopup: DisplayEventResultsCoroutine");

        bool hadAnyResults = false;

        if (ManagerCollection.Get<LeaderboardEventManager>().HasUndisplayedEventResults())
        {
            // Works on a copy, so claiming a result cannot change the list being walked.
            List<TopEmployeeResult> pendingResults = new List<TopEmployeeResult>(ManagerCollection.Get<LeaderboardEventManager>().PendingEventRewards);
            for (int resultIndex = 0; resultIndex < pendingResults.Count; ++resultIndex)
            {
                // Check for presence in raid room and still active before each one
                if (App.SceneManager.CurrentPopupOrSectionType == PopupType.PvPHub && m_raidRoomPage.activeInHierarchy)
                {
                    TopEmployeeResult result = pendingResults[resultIndex];
                    
                    // It's possible to get here when results have already been dealt with, so check they're ready before showing.
                    // Then check they haven't been displayed - displayed is cleared when event service logs out for any reason
                    if (result != null) 
                    {
                        if (result.IsReady && !result.Displayed)
                        {
                            hadAnyResults = true;

                            if (result.Event != null)
                            {
                                DKCLog.Info("Displaying tournament results for event {0}", result.Event.EventName);
                            }
                            else
                            {
                                DKCLog.Error("Displaying tournament results for event, but event data is missing from result!");
                            }

                            Darkenate(true);
                            {
                                var sceneManager = App.SceneManager;
                                yield return StartCoroutine(sceneManager.LoadPopupAysnc(PopupType.PvPTournamentResults));

                                var popup = sceneManager.GetCurrentPopup<TopEmployeeEventResultPopup>();
                                if (popup != null)
                                {
                                    popup.Populate(result);
                                    yield return popup.WaitForClose();
                                }
                            }
                            Darkenate(false);

                            if (result.Event != null)
                            {
                                DKCLog.Info("Claiming results for event {0}", result.Event.EventName);
                            }
                            else
                            {
                                DKCLog.Error("Claiming results for event, but event data is missing from result!");
                            }

                            Darkenate(true);
                            {
                                // the result must be claimed so the rewards are actually attained
                                StartCoroutine(ManagerCollection.Get<LeaderboardEventManager>().ClaimLeaderboardReward(result));

                                if (result.Event != null)
                                {
                                    DKCLog.Info("Waiting for chest open screen after event results for event {0}", result.Event.EventName);
                                }

                                // The chest open screen should appear soon afterwards
                                // wait for it
                                {
                                    var sceneManager = App.SceneManager;
                                    // Waits while a scene load is in progress, for at most about 1
                                    // s of scaled time. The chest-open screen is then looked for
                                    // once.
                                    float elapsed = 0f;
                                    while (sceneManager.IsLoadInProgress)
                                    {
                                        elapsed += Time.deltaTime;
                                        if (elapsed > 1f)
                                            break;

                                        yield return 0;
                                    }
                                }
                            }
                            Darkenate(false);

                            {
                                var popup = App.SceneManager.GetCurrentPopup<ChestOpenScreen>();
                                if (popup != null)
                                {
                                    yield return popup.WaitForClose();
                                }
                            }

                            if (result.Event != null)
                            {
                                DKCLog.Info("Finished results flow for event {0}", result.Event.EventName);
                            }
                        }
                    }
                }
                else
                {
                    break;
                }
            }
        }
        
        // Refreshes once after at least one result has been shown, rather than after each one.
        if (hadAnyResults)
        {
            StartCoroutine(FinishDisplayEventResultsCoroutine());
        }

        DKCLog.Debug("PvPHubPopup: Finished DisplayEventResultsCoroutine");
        m_displayEventResults = false;
    }

    /// <summary>
    /// Waits a frame, then refreshes the displayed event data and asks the services for an
    /// immediate refresh.
    /// </summary>
    private IEnumerator FinishDisplayEventResultsCoroutine()
    {
        yield return 0; // Wait a frame before refreshing

        RefreshCurrentEventData();
        App.OnlineServiceManager.RefreshServicesImmediately();
    }

    void StartCheckForUnopenedAttackChest()
    {
        if (!m_checkingForUnopenedAttackChest)
        {
            StartCoroutine(CheckForUnopenedAttackChestCoroutine());
        }
    }

    /// <summary>
    /// This coroutine will check for a chest that should be opening, if the client thinks it should be.
    /// the client "thinks" this based on the following rules:
    /// - If the player is currently attacking PVP, and on PvP hub wants the result.
    /// - The client started to unlock a chest AFTER the server calc was completed in an attack result.
    /// - The client was waiting for the chest to unlock.
    /// 
    /// If the client knows a PVP Attack was completed but did not recieve the unlock date,
    /// it will this coroutine (upon entering PvP Hub) for a chest to unlock,
    /// and then "Attempt" to open it.
    /// 
    /// If the client knows it is waiting for a chest to unlock, it will also watch the unlock date returned from the server.
    /// If the date differs, the client will take the value from the server.
    /// </summary>
    private IEnumerator CheckForUnopenedAttackChestCoroutine()
    {
        DKCLog.Debug("PvPHubPopup: CheckForUnopenedAttackChestCoroutine");

        m_checkingForUnopenedAttackChest = true;
        StarWallet starWallet = App.Get<StarManager>().AttackStarWallet;

        // Get the chest unlock
        DateTime unlockDateFromServer = App.OnlineServiceManager.GetCurrentChestUnlockDate();

        // If the client thinks its waiting on a chest to open
        if (starWallet.AnticipatingChestForTier != -1)
        {
            // If the client unlock date does not match, and ideally should be earlier than the server attack chest unlock date.
            if (starWallet.UnlockDate < unlockDateFromServer)
            {
                // Clear the stars to the appropriate unlock date for the attack tier
                starWallet.Clear(unlockDateFromServer);

                // May need to open a chest
                int anticipatingTier = starWallet.AnticipatingChestForTier;

                // A chest is obtained here only if one exists for the anticipated tier. Otherwise
                // the wallet has just been cleared to the server date.
                Chest chest = App.ChestManager.GetChestForLeaderboardTier(anticipatingTier, PvPChestType.Attack);
                if (chest != null)
                {
                    starWallet.Clear(unlockDateFromServer);
                    App.Get<ChestRewardManager>().ObtainChest(chest, EconomyTracking.Context.PvP_Attack);
                }
            }
            else if (starWallet.UnlockDate == unlockDateFromServer)
            {
                // Dates match: waits for the raid chest animation with input blocked, then tries
                // to open the chest for the anticipated tier.
                BlockInteraction(true);
                yield return new WaitWhile(() => m_raidChest.IsAnimating());

                yield return StartCoroutine(AttemptToOpenAttackChestCoroutine(starWallet.AnticipatingChestForTier));

                BlockInteraction(false);
            }
        }
        else
        {
            // If the local date differs from the server date, and should be earlier, without having any waiting on a chest.
            if (starWallet.Value == 0 && starWallet.UnlockDate > unlockDateFromServer)
            {
                // With no chest pending and an empty wallet, a local unlock date later than the
                // server's is replaced by the server's date.
                starWallet.Clear(unlockDateFromServer);
            }
        }

        m_checkingForUnopenedAttackChest = false;
        DKCLog.Debug("PvPHubPopup: Finished CheckForUnopenedAttackChestCoroutine");
    }

    /// <summary>
    /// Cost is the chest's purchase cost rounded to an int; Unity's RoundToInt sends halves to
    /// even, so 2.5 gives 2 and 3.5 gives 4. The wallet is only checked, not spent. On success the
    /// wallet is cleared to the server's unlock time, and the chest is obtained only when the
    /// server allows opening. On failure the wallet is left as it was.
    /// </summary>
    private IEnumerator AttemptToOpenAttackChestCoroutine(int currentTier)
    {
        DKCLog.Debug("PvPHubPopup: AttemptToOpenAttackChestCoroutine");

        Chest chest = App.ChestManager.GetChestForLeaderboardTier(currentTier, PvPChestType.Attack);

        if (chest != null)
        {
            int cost = Mathf.RoundToInt((float)chest.Definition.PurchaseCost);

            if (App.Get<StarManager>().AttackStarWallet.CanAfford(cost))
            {
                // Recorded before the request, so CheckForUnopenedAttackChestCoroutine still sees
                // a pending chest for this tier if the request does not complete.
                App.Get<StarManager>().AttackStarWallet.AnticipatingChestForTier = currentTier;

                var operation = App.OnlineServiceManager.AttemptToOpenChest();
                while (!operation.IsDone)
                {
                    yield return 0;
                }

                if (operation.IsSuccessful)
                {
                    EventService.OpenChestResult result = operation.Data;
                    DateTime chestUnlockTime = MelriLor.PCubed.Helpers.EpochTimeToUTCTime(result.UnlockTimestamp);
                    App.Get<StarManager>().AttackStarWallet.Clear(chestUnlockTime);
                    if (operation.Data.AllowedToOpen)
                    {
                        App.Get<ChestRewardManager>().ObtainChest(chest, EconomyTracking.Context.PvP_Attack);
                    }
                }
            }
        }

        DKCLog.Debug("PvPHubPopup: Finished AttemptToOpenAttackChestCoroutine");
    }

    /// <summary>
    /// Uses the local player's current tier at the time the results are collected. The chest is
    /// obtained only when Spend succeeds in taking its rounded cost from the defense wallet, so a
    /// wallet short of the cost gets nothing.
    /// </summary>
    private void AttemptToOpenDefenseChest()
    {
        Chest chest = null;

        int currentTier = LeaderboardEventManagerUtilities.GetLocalPlayerCurrentTierID(); // Get the CURRENT tier for defense stars (did you get attacked while offline?? no bonus chest for u)
        chest = App.ChestManager.GetChestForLeaderboardTier(currentTier, PvPChestType.Defense);

        if (chest != null)
        {
            int cost = Mathf.RoundToInt((float)chest.Definition.PurchaseCost);
            if (App.Get<StarManager>().DefenseStarWallet.Spend(cost))
            {
                App.Get<ChestRewardManager>().ObtainChest(chest, EconomyTracking.Context.PvP_Defence);
            }
        }
    }

    #endregion

    #region Utilities

    /// <summary>
    /// True only when an event exists and has more than 0 seconds left. This decides the raid
    /// button state in both refresh paths.
    /// </summary>
    private bool CanStartRaid()
    {
        bool canConnect = ManagerCollection.Get<LeaderboardEventManager>().HasEvent && ManagerCollection.Get<LeaderboardEventManager>().RemainingSecondsInCurrentEvent > 0;

        return canConnect;
    }

    /// <summary>
    /// True when there is no event and either the placeholder is already showing or no refresh is
    /// in progress. So during a refresh the placeholder is not newly shown, but a shown one stays
    /// up.
    /// </summary>
    private bool ShouldShowNoEventStatus(bool alreadyShowing = false)
    {
        bool show = (alreadyShowing || !App.OnlineServiceManager.Refresher.IsRefreshing ) && !ManagerCollection.Get<LeaderboardEventManager>().HasEvent;
        return show;
    }

    /// <summary>
    /// True while leaderboards have not arrived and the no-event status does not apply. The
    /// WaitWhile loops therefore end either when leaderboards arrive or when no event is confirmed
    /// outside a refresh.
    /// </summary>
    bool GettingLeaderboards()
    {
        bool waiting = !ManagerCollection.Get<LeaderboardEventManager>().HasLeaderboards && !ShouldShowNoEventStatus();
        return waiting;
    }

    #endregion
}
