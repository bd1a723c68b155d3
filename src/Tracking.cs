/*
 * Turns game activity into analytics events and funnel progress events, each logged through
 * TrackingHelper and then sent. Initialise runs once per process: it sends a user info event and
 * subscribes handlers to the raid, prestige, advertising, game area and player level managers, and
 * Shutdown removes those same handlers. Raid start and end events share per-environment start
 * counters kept by TrackingHelper. A PvP raid end event is held in a static field until
 * FirePvpRaidScoreUpdated sends it. Funnel events read and advance a per-funnel CurrentFunnelIndex
 * in the serialized FunnelData, so each funnel only moves forward.
 */
using UnityEngine;
using MelriLor.Core;
using MelriLor.Store;
using MelriLor.Analytics;
using System.Collections.Generic;
using System;
using System.Text;

public class Tracking : Singleton<Tracking>, IInitialised
{
    /// <summary>
    /// Static, so it outlives the component instance; Shutdown never clears it, so a later
    /// Initialise sends no second user info event and adds no handlers again.
    /// </summary>
    private static bool s_initialized;

    // need to cache pvp raid end to use it in second call with scoring info
    private static AnalyticEvent s_cachedPvpRaidEvent;

    /// <summary>
    /// Holds the funnel definitions and their current indices that SendFunnelEvent reads and
    /// advances; it must be assigned, since the funnel methods use it without a null check.
    /// </summary>
    [SerializeField]
    private FunnelData m_funnelData;

    public void Awake()
    {
        // A second Tracking object destroys its own GameObject, so only the first instance becomes
        // the shared singleton.
        if (Tracking.s_instance != null)
        {
            UnityEngine.Object.Destroy(base.gameObject);
        }
        else
        {
            Tracking.s_instance = this;
        }
    }

    public void Initialise()
    {
        // Every step below runs at most once, even if Initialise is called again.
        if (!Tracking.s_initialized)
        {
            AnalyticEvent analyticEvent = Analytics.UserInfoEvent();
            TrackingHelper.AddUserId(analyticEvent);
            TrackingHelper.AddAdvertisingID(analyticEvent);
            Analytics.Send(analyticEvent);
            TrackingHelper.LogEvent(analyticEvent);
            Tracking.s_initialized = true;

            // adding events subscriptions
            var raidManager = ManagerCollection.Get<RaidManager>();
            raidManager.OnRaidStarted += RaidStart;
            raidManager.OnRaidEnded += RaidEnd;
            ManagerCollection.Get<PrestigeManager>().OnPrestigeDataPass += Prestige;
            ManagerCollection.Get<AdvertisingManager>().OnPostVideoCompleted += IVICompleted;

            var gameAreaManager = ManagerCollection.Get<GameAreaManager>();
            gameAreaManager.OnGameAreaUpdated += OnAreaUnlocked;

            var playerLevel = ManagerCollection.Get<PlayerLevel>();
            playerLevel.XpAdded += HandleXpAdded;

            // Runs after the subscriptions and sends step 0 for each funnel that has not yet
            // reached it.
            SendInitialFunnelEvents();
        }
    }

    public void Shutdown()
    {
        // Must remove exactly the handlers Initialise adds; keep the two lists in step when adding
        // a subscription.
        var raidManager = ManagerCollection.Get<RaidManager>();
        raidManager.OnRaidStarted -= RaidStart;
        raidManager.OnRaidEnded -= RaidEnd;
        ManagerCollection.Get<PrestigeManager>().OnPrestigeDataPass -= Prestige;
        ManagerCollection.Get<AdvertisingManager>().OnPostVideoCompleted -= IVICompleted;

        var gameAreaManager = ManagerCollection.Get<GameAreaManager>();
        gameAreaManager.OnGameAreaUpdated -= OnAreaUnlocked;

        var playerLevel = ManagerCollection.Get<PlayerLevel>();
        playerLevel.XpAdded -= HandleXpAdded;
    }

    public static void RaidStart(Raid raid)
    {
        // Static handler, so it checks that a Tracking instance exists before sending.
        if (Exists)
        {
            AnalyticEvent analyticEvent = Analytics.Event("LevelStart");
            TrackingHelper.AddRaidType(analyticEvent, raid);
            // The per-environment start count is updated before it is read, so LevelIndex includes
            // this start.
            TrackingHelper.IncrementOvRaidStartsThisEnvironment(raid);

            analyticEvent.Add("WorldIndex", raid.Environment.Index);
            analyticEvent.Add("LevelIndex", TrackingHelper.GetOvRaidStartsThisEnvironment(raid));

            analyticEvent.Add("EnemyPower", GetOpponentPowerLevel(raid));
            analyticEvent.Add("PlayerPower", GetPlayerPowerLevel(raid));

            analyticEvent.Add("PVPRaid", raid.IsPvP() ? "true" : "false");
            TrackingHelper.AddOveralls(analyticEvent, true);
            Analytics.Send(analyticEvent);
            TrackingHelper.LogEvent(analyticEvent);
        }
    }

    private static int GetOpponentPowerLevel(Raid raid)
    {
        // PvP power comes from the raid setup; other raids use the audit manager's raid level
        // offset.
        if (raid is PVPRaid)
        {
            var pvpRaid = raid as PVPRaid;
            return pvpRaid.RaidSetup.OpponentPowerLevel;
        }
        else
        {
            return ManagerCollection.Get<AuditManager>().GetRaidLeveloffset();
        }
    }

    private static int GetPlayerPowerLevel(Raid raid)
    {
        if (raid is PVPRaid)
        {
            var pvpRaid = raid as PVPRaid;
            return pvpRaid.RaidSetup.AttackerPowerLevel;
        }
        else
        {
            // Non-PvP player power is the computed power of the player's own audit defense at this
            // raid's environment index.
            return (int)PowerLevel.CalculateForLocation(DefenseSetupType.OwnAuditDefense, raid.Environment.Index, Character.Side.Defense);
        }
    }

    public static void RaidEnd(Raid raid)
    {
        if (Exists)
        {
            var analyticEvent = Analytics.Event("LevelEnd");
            // The event object is cached before its fields are added, so every field added below
            // still appears when FirePvpRaidScoreUpdated sends it later.
            if (raid.IsPvP())
            {
                s_cachedPvpRaidEvent = analyticEvent;
            }

            TrackingHelper.AddRaidType(analyticEvent, raid);
            // Every raid end, PvP or not, counts toward LevelEnds.
            TrackingHelper.IncrementCounter(TrackingStorage.OverallValue.LevelEnds);
            analyticEvent.AddInt("WorldIndex", raid.Environment.Index);
            // Reads the start count without changing it, so LevelIndex matches the one sent by
            // RaidStart for the same environment, as long as no other start came in between.
            analyticEvent.AddInt("LevelIndex", TrackingHelper.GetOvRaidStartsThisEnvironment(raid));
            analyticEvent.AddInt("AutoTap", raid.UsedAutoTap ? 1 : 0);

            var characterMonsterStateCSV = string.Empty;
            if (raid.IsPvP())
            {
                var defenders = ManagerCollection.Get<CharacterManager>().Defenders;
                var raiders = raid.RaidingParty.AliveRaiders;
                var deadRaiders = raid.RaidingParty.DeadRaiders;

                // Codes used in MonsterState, one per defender slot, in the form "id:state".
                const int STATE_UNOWNED_VALUE = 0;
                const int STATE_DEAD_VALUE = 3;
                const int STATE_ALIVE_VALUE = 2;
                const int STATE_LASTSTAND_VALUE = 1;

                var builder = new StringBuilder();
                // For each defender, its Definition is looked for first among the alive raiders
                // and then among the dead raiders; the first match decides. For example, owned
                // alive 5, owned dead 7 and unowned 9 give "5:2,7:3,9:0".
                for (int indexDefender = 0; indexDefender < defenders.Count; indexDefender++)
                {
                    if (indexDefender > 0) { builder.AppendFormat(","); }
                    var wasOwned = defenders[indexDefender].IsOwned;
                    var wasAlive = false;
                    for (int indexAlive = 0; indexAlive < raiders.Count && wasAlive == false; indexAlive++)
                    {
                        if (defenders[indexDefender].Definition == raiders[indexAlive].Definition)
                        {
                            wasAlive = true;
                        }
                    }

                    var wasDead = false;
                    if (wasAlive == false)
                    {
                        for (int indexDead = 0; indexDead < deadRaiders.Count && wasDead == false; indexDead++)
                        {
                            if (defenders[indexDefender].Definition == deadRaiders[indexDead].Definition)
                            {
                                wasDead = true;
                            }
                        }
                    }

                    // An owned defender that is in neither raider list counts as last stand.
                    var wasLastStand = wasOwned && wasAlive == false && wasDead == false;

                    int converted;
                    // Ownership is checked first, so an unowned defender is reported as 0 even if
                    // it matched a raider.
                    if (wasOwned == false)
                        converted = STATE_UNOWNED_VALUE;
                    else if (wasLastStand)
                        converted = STATE_LASTSTAND_VALUE;
                    else if (wasAlive)
                        converted = STATE_ALIVE_VALUE;
                    else
                        converted = STATE_DEAD_VALUE;

                    builder.AppendFormat("{0}:{1}", defenders[indexDefender].Definition.ID, converted);
                }

                characterMonsterStateCSV = builder.ToString();
                analyticEvent.Add("MonsterState", characterMonsterStateCSV);

                var pvpRaid = raid as PVPRaid;
                // Falls back to no level fields when IsPvP is true but the raid is not a PVPRaid.
                if (pvpRaid != null)
                {
                    analyticEvent.AddInt("EnemyLevel", (int)pvpRaid.RaidSetup.OpponentLevel);
                    analyticEvent.AddInt("PlayerLevel", pvpRaid.RaidSetup.AttackerLevel);
                }
            }

            analyticEvent.AddInt("EnemyPower", GetOpponentPowerLevel(raid));
            analyticEvent.AddInt("PlayerPower", GetPlayerPowerLevel(raid));
            analyticEvent.Add("Score", raid.RoomIndexReached);
            analyticEvent.Add("Looters", raid.PlayersRemainingAlive);
            analyticEvent.AddInt("Time", (int)raid.TimeElapsed);
            analyticEvent.Add("Moves", raid.RaidingPartyHits);
            int result = 0;

            // PvP uses 1 for a win and 0 for a loss, and a forfeit overrides both with 2.
            if (raid.IsPvP())
            {
                result = raid.IsVictorious() ? 1 : 0;
                if (ManagerCollection.Get<OnlineServiceManager>().AttackRaidManager.DidForfeit)
                {
                    result = 2;
                }
            }
            else
            {
                // Non-PvP uses the reverse coding, 0 when IsVictorious and 1 otherwise, and a
                // Conflict win state overrides both with 2.
                result = raid.IsVictorious() ? 0 : 1;
                if (raid.WinCondition == Raid.WinState.Conflict)
                {
                    // will be 2 - no wins, no loses
                    result = 2;
                }
            }

            analyticEvent.AddInt("Result", result);

            // sent pvp raid end only after we get scoring events
            if (raid.IsPvP() == false)
            {
                TrackingHelper.AddOveralls(analyticEvent, true);
                Analytics.Send(analyticEvent);
                TrackingHelper.LogEvent(analyticEvent);
            }
        }
    }

    public static void FirePvpRaidScoreUpdated()
    {
        // Does nothing when no PvP raid end is waiting, so repeated calls are harmless.
        if (s_cachedPvpRaidEvent != null)
        {
            // Overall values are added at send time, so they reflect the state after scoring and
            // not at raid end.
            TrackingHelper.AddOveralls(s_cachedPvpRaidEvent, true);
            Analytics.Send(s_cachedPvpRaidEvent);
            TrackingHelper.LogEvent(s_cachedPvpRaidEvent);
            // Clearing the cache means each PvP raid end event is sent only once.
            s_cachedPvpRaidEvent = null;
        }
    }

    public void Prestige()
    {
        // After a prestige the per-environment start counts begin again, so the next LevelIndex
        // values restart.
        TrackingHelper.ResetOvRaidStartsAllEnvironments();
    }

    public static void SessionStart()
    {
        if (Exists)
        {
            AnalyticEvent analyticEvent = Analytics.Event("SessionStart");
            analyticEvent.Add("Coldboot", Singleton<SessionTracking>.Instance.IsColdBoot);
            Analytics.Send(analyticEvent);
            TrackingHelper.LogEvent(analyticEvent);
        }
    }

    public static void SessionEnd()
    {
        if (Exists)
        {
            AnalyticEvent analyticEvent = Analytics.Event("SessionEnd");
            analyticEvent.Add("CourierCount", SessionStats.Instance.CouriersSpawned);
            analyticEvent.Add("CouriersTappedCount", SessionStats.Instance.CouriersTapped);
            // The session timing doubles are truncated to whole seconds, except Boottime, which is
            // kept as a float.
            analyticEvent.AddInt("SecondsSinceLastSession", (int)Singleton<SessionTracking>.Instance.SecondsBetweenSessions);
            analyticEvent.AddInt("SecondsSinceStart", (int)Singleton<SessionTracking>.Instance.SecondsSinceSessionStart);
            analyticEvent.AddInt("MonsterAssignments", SessionStats.Instance.MonstersAssigned);
            analyticEvent.AddInt("MonstersGained", SessionStats.Instance.MonstersGained);
            analyticEvent.AddFloat("Boottime", (float)Singleton<SessionTracking>.Instance.SecondsToCompleteBoot);
            TrackingHelper.AddOveralls(analyticEvent, true);
            Analytics.Send(analyticEvent);
            TrackingHelper.LogEvent(analyticEvent);
        }
    }

    /// <summary>
    /// Instance handler for the advertising manager's post-video event; unlike the static handlers
    /// it needs no Exists check.
    /// </summary>
    private void IVICompleted()
    {
        AnalyticEvent analyticEvent = Analytics.Event("IVICompleted");
        TrackingHelper.AddOveralls(analyticEvent, true);
        Analytics.Send(analyticEvent);
        TrackingHelper.LogEvent(analyticEvent);
    }

    public static void TrackProgress(ProgressionType type, string progressId, int value)
    {
        try
        {
            // Lets TrackingHelper suppress repeats of an already reported value for this
            // progression type.
            if (TrackingHelper.IsRepeatProgressEventAndThisMatters(type, value))
            {
                return;
            }

            string progressEventSubType = TrackingHelper.GetValidProgressSubType(type, progressId, value);

            var analyticEvent = Analytics.Event("Progress");
            analyticEvent.AddString("ProgressionType", type.ToString());
            analyticEvent.AddString("ProgressionSubType", progressEventSubType);
            analyticEvent.AddString("ProgressAchieved", value.ToString());
            TrackingHelper.AddOveralls(analyticEvent, true);
            Analytics.Send(analyticEvent);
            TrackingHelper.LogEvent(analyticEvent);

            // update stored event state 
            TrackingHelper.StoreProgressEvent(type, value);
        }
        catch (Exception e)
        {
            Fabric.Crashlytics.Crashlytics.RecordCustomException(string.Format("TrackProgressException ({0})", e.GetType().Name), e.Message, e.StackTrace);
            DKCLog.Exception(e);
        }
    }

    // --------------------------------------------------
    // for reporting purchases, including if a purchase fails
    // this is distinct from /analytics_productPurchases/
    // which is only reported on successful purchase
    static bool TryGetPricingForProduct(StoreProduct product, string productIdentifier, out IPurchaseInformation pricing)
    {
        bool found = false;
        pricing = null;
        for (int i = 0; i < product.ProductPurchasing.Count; i++)
        {
            Purchasing purchasing = product.ProductPurchasing[i];
            if (purchasing.ProductIdentifier == productIdentifier)
            {
                pricing = purchasing.Pricing;
                found = true;
                break;
            }
        }

        return found;
    }

    public static void TrackPurchaseAnalytics(Transaction transaction, string lteId, string pricingType, string subscriptionType)
    {
        // Convenience overload that unpacks a Transaction, including its dictionary form as extra
        // event data.
        TrackPurchaseAnalytics(transaction.Product, transaction.ProductIdentifier, transaction.Receipt, lteId, pricingType, subscriptionType, transaction.ToDictionary());
    }

    public static void TrackPurchaseAnalytics(StoreProduct product, string productIdentifier, string receipt
            , string lteId, string pricingType, string subscriptionType, Dictionary<string, object> transactionData = null)
    {
        IPurchaseInformation pricing = null;

		TryGetPricingForProduct(product, productIdentifier, out pricing);
		
		// Address some server/client mismatch issues in price reporting.
		// Look for a default price if none provided by the server.
		if (pricing == null)
		{
			// Fallback order: the matching purchasing entry, then the product's
			// PurchaseInformation pricing, then its DefaultPurchaseInformation pricing.
			if (product.PurchaseInformation.Pricing !=null)
			{
				pricing = product.PurchaseInformation.Pricing;
			}
			else if (product.DefaultPurchaseInformation.Pricing!=null)
			{
				pricing = product.DefaultPurchaseInformation.Pricing;
			}
		}

		if (pricing == null)
		{
			// With no pricing at all, nothing is counted or sent; only a debug line is written.
			Log.Debug("No pricing was available for product: " + product.name);
		}
		else
		{
			float amountSpent = (float)pricing.GetPrice();
			string currency = pricing.GetCurrencyCode();
        	string localisedPrice = pricing.GetLocalisedPrice();

			// for TrackingHelper_AddLTVPurchasingInfo
			TrackingHelper.IncrementPurchaseCount();
			TrackingHelper.IncrementPurchaseAmount(amountSpent);
			TrackingHelper.SetPurchaseCurrency(currency);
			TrackingStorage.Flush();

			AnalyticEvent analyticEvent = Analytics.ProductPurchasedEvent(productIdentifier, product.Category, amountSpent
																, localisedPrice, currency
                                                                , Singleton<StoreManager>.Instance.Catalogue.VerifyPurchases, receipt
                                                                , lteId, pricingType, subscriptionType, transactionData);
			if (analyticEvent != null)
			{
				// NOTE: Currently TrackingHelper_AddLTVPurchasingInfo & AddPlayTime must be called BEFORE LogEvent and SendEvent
				TrackingHelper.AddPlayTime(analyticEvent);
				// Passes false here, unlike the other events in this class, which all pass true.
				TrackingHelper.AddOveralls(analyticEvent, false);

				TrackingHelper.LogEvent(analyticEvent);
				analyticEvent.Send();
			}
		}
    }

    // --------------------------------------------------

    public static void TrackSubscriptionCancellationpAnalytics()
    {
        var analyticEvent = Analytics.Event("Subscription Cancellation");
        TrackingHelper.AddOveralls(analyticEvent, true);
        Analytics.Send(analyticEvent);
        TrackingHelper.LogEvent(analyticEvent);
    }

    // --------------------------------------------------

    public static void TrackUserGroupAnalytics()
    {
        var analyticEvent = Analytics.Event("User Group");
        // A user counts as monthly while the monthly gem card still has daily rewards remaining.
        bool isMonthly = (ManagerCollection.Get<MonthlyGemCardManager>().DailyRewardsRemaining > 0);
        analyticEvent.AddInt("isMonthly", isMonthly ? 1 : 0);
        TrackingHelper.AddOveralls(analyticEvent, true);
        Analytics.Send(analyticEvent);
        TrackingHelper.LogEvent(analyticEvent);
    }

    // --------------------------------------------------
    public static void TrackReviveAnalytics(Defender defender, string cause="NA")
    {
        var analyticEvent = Analytics.Event("Revive");
        analyticEvent.Add("RemainingTime", defender.DetermineTimeToRevive());
        analyticEvent.Add("MaxTime", defender.Definition.ReviveTime);
        analyticEvent.Add("MonsterID", defender.Definition.ID);
        analyticEvent.Add("MonsterLevel", defender.Level);
        analyticEvent.Add("Screen", cause);
        // While revive time remains, Cost is the price to revive now; otherwise it is the maximum
        // revive cost.
        analyticEvent.Add("Cost", defender.DetermineTimeToRevive() > 0 ? defender.DetermineCostToReviveNow():defender.DetermineMaxReviveCost());
        TrackingHelper.AddOveralls(analyticEvent, true);
        Analytics.Send(analyticEvent);
        TrackingHelper.LogEvent(analyticEvent);
    }

    // --------------------------------------------------
    public static void TrackRechargeTrapAnalytics(Trap trap, string cause = "NA")
    {
        var analyticEvent = Analytics.Event("RechargeTrap");
        // Read once and reused for both RemainingTime and the choice of Cost.
        int remainingTimeInSeconds = trap.CalculateRemainingSecondsToFullyRecharge();
        analyticEvent.Add("RemainingTime", remainingTimeInSeconds);
        analyticEvent.Add("MaxTime", trap.CalculateMaxSecondsToFullyRecharge());
        analyticEvent.Add("TrapID", trap.Definition.ID);
        analyticEvent.Add("TrapLevel", trap.Level);
        analyticEvent.Add("Screen", cause);
        // Same rule as revives: the current recharge price while time remains, otherwise the
        // maximum price.
        analyticEvent.Add("Cost", remainingTimeInSeconds > 0 ? trap.CalculateTotalRechargePrice() : trap.CalculateMaxRechargePrice());
        TrackingHelper.AddOveralls(analyticEvent, true);
        Analytics.Send(analyticEvent);
        TrackingHelper.LogEvent(analyticEvent);
    }

    // --------------------------------------------------

    public static void TrackCourierChoice(SpellDefinition[] spellChoices, int selection)
    {
        string choiceString = "";
        var presentDatabase = ManagerCollection.Get<PresentManager>().PresentDatabase;
        // Builds one CSV slot per present database entry: "2" if that entry's IVI spell was
        // offered and selected, "1" if it was offered but not selected, "0" otherwise. Only the
        // first two choices are checked. With four entries, choices matching entries 1 and 3, and
        // selection 1, the result is "0,1,0,2".
        for (int index = 0; index < presentDatabase.Count; ++index)
        {
            if (index > 0)
            {
                choiceString += ",";
            }

            // If both choices carry the same spell ID, this first branch wins, and the entry is
            // coded only by whether selection is 0.
            if (spellChoices != null && spellChoices.Length > 0 && spellChoices[0] != null && spellChoices[0].ID == presentDatabase[index].IVISpellID)
            {
                choiceString += (selection == 0) ? "2" : "1";
            }
            else if (spellChoices != null && spellChoices.Length > 1 && spellChoices[1] != null && spellChoices[1].ID == presentDatabase[index].IVISpellID)
            {
                choiceString += (selection == 1) ? "2" : "1";
            }
            else
            {
                choiceString += "0";
            }
        }

        SendChoice("CourierChoice", string.Empty, choiceString);
    }

    private static void SendChoice(string choiceType, string choiceSubType, string csvData)
    {
        AnalyticEvent analyticEvent = Analytics.Event("Choice");
        analyticEvent.Add("OptionStatusArray", csvData);
        analyticEvent.Add("ChoiceType", choiceType);

        // ChoiceSubType is omitted for null or empty values, as in the courier choice.
        if (string.IsNullOrEmpty(choiceSubType) == false)
        {
            analyticEvent.Add("ChoiceSubType", choiceSubType);
        }

        TrackingHelper.AddOveralls(analyticEvent, true);
        Analytics.Send(analyticEvent);
        TrackingHelper.LogEvent(analyticEvent);
    }

    public static void HandleXpAdded( PlayerLevel playerLevel )
    {
        // XP changes become PlayerLevel progress, with no progress id and the level derived from
        // the new XP.
        TrackProgress( ProgressionType.PlayerLevel, null, playerLevel.DetermineLevel() );
    }

    // -------------------------
    public enum ProgressionType
    {
        Environments,
        Rooms,
        Prestiges,
        Missions,
        Relics,
        PlayerLevel,
        LTECards
    };

    #region FUNNEL EVENTS

    public void SendFunnelEvent(FunnelData.FunnelType type, int funnelIndex, int branch = 0, string addtionalinfo = "", int versionOverride = -1)
    {
        var securityScore = ManagerCollection.Get<SecurityScoreManager>();
        // No funnel events are sent, and no funnel index advances, while the security score is
        // non-zero.
        if (securityScore.SecurityScore != 0)
        {
            return;
        }

        var definition = m_funnelData.GetFunnelDefinition(type);
        if (definition == null)
        {
            return;
        }

        // Passing -1 means the next step, so a funnel at step 2 sends step 3.
        if (funnelIndex == -1)
        {
            funnelIndex = definition.CurrentFunnelIndex + 1;
        }

        // Funnels only move forward; a step at or below the current index is dropped silently.
        if (definition.CurrentFunnelIndex >= funnelIndex)
        {
            return;
        }

        // LTE funnel progression logging
        string id = definition.ID;
        // The two LTE funnels append the extra info to the event id, so each LTE gets its own
        // funnel event name.
        if (type == FunnelData.FunnelType.LTEFOMO || type == FunnelData.FunnelType.LTEAcquire)
        {
            id = definition.ID + (addtionalinfo ?? string.Empty);
        }

        // funnel event
        var analyticEvent = Analytics.Event("funnel." + id);
        TrackingHelper.AddUserId(analyticEvent);
        // A versionOverride of -1 means the FunnelData version is used.
        int version = versionOverride == -1 ? m_funnelData.Version : versionOverride;

        analyticEvent.AddInt("Progression", funnelIndex);
        analyticEvent.AddInt("Branch", branch);
        analyticEvent.AddInt("Version", version);

        if (addtionalinfo != string.Empty)
        {
            analyticEvent.AddString("AdditionalInformation", addtionalinfo);
        }
        
        TrackingHelper.LogEvent(analyticEvent);
        Analytics.Send(analyticEvent);

        // increment funnel index
        definition.CurrentFunnelIndex = funnelIndex;

        DKCLog.Log("SendFunnelEvent: " + type.ToString() + " " + funnelIndex);
    }

    private void SendInitialFunnelEvents()
    {
        for (int i = 0; i < m_funnelData.FunnelDefinitions.Length; i++)
        {
            // Step 0 is sent only for funnels whose current index is still below 0; the Level
            // funnel carries "APP_START" as its extra info.
            SendFunnelEvent(m_funnelData.FunnelDefinitions[i].Type, 0, 0, (m_funnelData.FunnelDefinitions[i].Type == FunnelData.FunnelType.Level) ? "APP_START" : string.Empty);
        }
    }

    // Monsters
    public void OnDefenderAdopted(ICollectable collectable)
    {
        var characterManager = ManagerCollection.Get<CharacterManager>();
        // The funnel step is the owned defender count, so only a new highest count produces an
        // event.
        SendFunnelEvent(FunnelData.FunnelType.Monsters, characterManager.OwnedDefendersCount());

        if (collectable.IsLimitedEdition)
        {
            // Limited edition cards report progress as the total limited edition count over
            // defenders, traps and spell cards.
            TrackProgress(ProgressionType.LTECards, collectable.Id, GetAllLimitedEditionCardsCount());
        }
    }

    // Traps
    public void OnTrapAcquired(ICollectable collectable)
    {
        var trapManager = ManagerCollection.Get<TrapManager>();
        SendFunnelEvent(FunnelData.FunnelType.Traps, trapManager.OwnedTrapsCount());

        if (collectable.IsLimitedEdition)
        {
            TrackProgress(ProgressionType.LTECards, collectable.Id, GetAllLimitedEditionCardsCount());
        }
    }

    // Spells
    public void OnSpellCardAcquired(ICollectable collectable)
    {
        var spellCardManager = ManagerCollection.Get<SpellCardManager>();
        SendFunnelEvent(FunnelData.FunnelType.Spellcards, spellCardManager.OwnedSpellCardCount());

        if (collectable.IsLimitedEdition)
        {
            TrackProgress(ProgressionType.LTECards, collectable.Id, GetAllLimitedEditionCardsCount());
        }
    }
    public int GetAllLimitedEditionCardsCount()
    {
        var characterManager = ManagerCollection.Get<CharacterManager>();
        var trapManager = ManagerCollection.Get<TrapManager>();
        var spellCardManager = ManagerCollection.Get<SpellCardManager>();

        // Sums the limited edition entries across all three managers' collectables.
        int result = characterManager.Collectables.CountIf(entry => entry.IsLimitedEdition )
                   + trapManager.Collectables.CountIf(entry => entry.IsLimitedEdition)
                   + spellCardManager.Collectables.CountIf(entry => entry.IsLimitedEdition);
        
        return result;
    }

    // We track some new areas accessed to correctly advance some funnel events
    public void OnAreaUnlocked(IGameAreaState area)
    {
        // Updates for areas that are not available are ignored.
        if (area.IsAvailable == false)
        {
            return;
        }

        if (area.GameArea == GameAreas.IVIWheel)
        {
            // Area access maps to button step 1, which is sent only if that funnel has not yet
            // passed step 0.
            SendButtonActionEvent(FunnelData.FunnelType.IVI, Button.AbleToAccessButton);
        }
        else if (area.GameArea == GameAreas.IAPStore)
        {
            SendButtonActionEvent(FunnelData.FunnelType.Monetization, Button.AbleToAccessButton);
        }
    }

    #region BUTTON CLASSIFICATIONS
    /// <summary>
    /// The values are the funnel indices that get sent, so their order decides which later states
    /// can still advance the funnel.
    /// </summary>
    public enum RateGameStates
    {
        PreRateGamePopup = 1,
        ClicksThumbsUp = 2,
        SeesRateGame = 3,
        OptsToRateGame = 4,
        RatesGame = 5,
    }
    public void SendRateGameEvent(RateGameStates state)
    {
        SendFunnelEvent(FunnelData.FunnelType.RateGame, (int)state);
    }

    /// <summary>
    /// Used as funnel indices in the same way as RateGameStates.
    /// </summary>
    public enum EnableNotifications
    {
        PresentedWithDialog = 1,
        EnablesNotifications = 2,
        NotificationsEnabled = 3,
    }
    public void SendPushPermissionsEvent(EnableNotifications state)
    {
        SendFunnelEvent(FunnelData.FunnelType.EnableNotifications, (int)state);
    }

    /// <summary>
    /// Shared button funnel steps; ButtonActionSucceedsSecondTime exists so that a repeated success
    /// can still move a funnel forward.
    /// </summary>
    public enum Button
    {
        AbleToAccessButton = 1,
        AccessedScreenWithButton = 2,
        PressesButton = 3,
        ButtonActionSucceeds = 4,
        ButtonActionSucceedsSecondTime = 5,
    }

    public void SendButtonActionEvent(FunnelData.FunnelType type, Button state)
    {
        // A second success while the funnel already sits at step 4 is raised to step 5; without
        // this it would be dropped as not moving forward.
        if (state == Button.ButtonActionSucceeds)
        {
            // increase funnel state if updated state is the same as previous state
            var definition = m_funnelData.GetFunnelDefinition(type);
            if (definition == null)
            {
                return;
            }

            if (definition.CurrentFunnelIndex == (int)state)
            {
                state = Button.ButtonActionSucceedsSecondTime;
            }
        }

        SendFunnelEvent(type, (int)state);
    }

    /// <summary>
    /// Every successful purchase advances the Monetization button funnel, and the FirstTimeOffer
    /// funnel is handled separately below.
    /// </summary>
    public void SendPurchaseSuccessEvent(bool firstTimeOffer)
    {
        // MONETIZATION
        SendButtonActionEvent(FunnelData.FunnelType.Monetization, Button.ButtonActionSucceeds);

        if (firstTimeOffer)
        {
            SendButtonActionEvent(FunnelData.FunnelType.FirstTimeOffer, Button.ButtonActionSucceeds);
        }
        else
        {
            // A purchase that is not a first-time offer still moves the FirstTimeOffer funnel from
            // step 4 to step 5, and leaves it unchanged at any other step.
            var definition = m_funnelData.GetFunnelDefinition(FunnelData.FunnelType.FirstTimeOffer);
            if (definition != null)
            {
                if (definition.CurrentFunnelIndex == ( int )(Button.ButtonActionSucceeds))
                {
                    SendButtonActionEvent(FunnelData.FunnelType.FirstTimeOffer, Button.ButtonActionSucceedsSecondTime);
                }
            }
        }
    }
    #endregion //BUTTON CLASSIFICATIONS
    #endregion //FUNNEL EVENTS
}
