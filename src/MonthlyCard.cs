/*
 * Holds one monthly-card subscription: how many daily chest rewards are left, when the next one
 * falls due, and the three spells the card keeps running. A card comes from ConstructFromID on
 * purchase or from ConstructFromProfile on load. SaveProfile writes it back under a key built from
 * its product ID. RewardAllDailyChestsDue compares NextRewardTime with ProcessedTime, which the
 * caller must set first, then sends one inbox chest message per due day and lowers the count.
 * CacheDefinition looks up the subscription definition once through the store catalogue, and both
 * the rewards and Cast use it.
 */
using System;
using Clicker.Core;
using UnityEngine;
using MelriLor.Core.Storage;
using MelriLor.PCubed;
using MelriLor.Store;

public class MonthlyCard
{
    /// <summary>
    /// Passed to each inbox message as its duration.
    /// </summary>
    private static readonly int MESSAGE_DURATION = 30;

    public string ProductID { get; private set; }

    /// <summary>
    /// The time against which due rewards are measured; the caller updates it before rewards are
    /// checked.
    /// </summary>
    DateTime m_processedTimeStamp;
    public DateTime ProcessedTime
    {
        get { return m_processedTimeStamp; }
        set { m_processedTimeStamp = value; }
    }

    DateTime m_nextRewardTimeStamp;
    public DateTime NextRewardTime
    {
        get { return m_nextRewardTimeStamp; }
        set { m_nextRewardTimeStamp = value; }
    }

    /// <summary>
    /// Days of rewards still owed. ShortenByMonth can take it to zero or below, and at zero or less
    /// the reward check finds nothing due.
    /// </summary>
    int m_rewardsRemaining;
    public int DailyRewardsRemaining
    {
        get { return m_rewardsRemaining; }
        set { m_rewardsRemaining = value; }
    }

    SubscriptionDefinition m_definition;
    /// <summary>
    /// Always three slots. The constructor fills them with spells made from an empty definition ID,
    /// so Stop, UpdateTime and AddTime can loop over them before any Cast.
    /// </summary>
    ISpell[] m_spell = new ISpell[3];

    private MonthlyCard()
    {
        // Initialise the spell array to null-spells.
        m_spell[0] = SpellFactory.CreateFromDefinitionID(null, string.Empty);
        m_spell[1] = SpellFactory.CreateFromDefinitionID(null, string.Empty);
        m_spell[2] = SpellFactory.CreateFromDefinitionID(null, string.Empty);
    }

    private static DateTime ConvertTimeStampToDate(long timeStamp)
    {
        return Helpers.EpochTimeToUTCTime(timeStamp);
    }

    private static long ConvertDateToTimeStamp(DateTime date)
    {
        // Whole seconds since Helpers.EpochTimeStamp; the cast to long drops any fraction.
        long timeStamp = (long)(date - Helpers.EpochTimeStamp).TotalSeconds;
        return timeStamp;
    }

    public static MonthlyCard ConstructFromID(string productID)
    {
        // Server time is preferred, falling back to DKCTime.UtcNow when server time is not
        // trusted.
        DateTime currentTime = DKCTime.GetCurrentServerTime();
        if (!DKCTime.ShouldTrustServerTime())
        {
            currentTime = DKCTime.UtcNow;
        }

        MonthlyCard result = new MonthlyCard();
        {
            result.ProductID = productID;
            result.m_processedTimeStamp = currentTime;
            // The first reward falls one day after purchase, with DAYS_IN_MONTH (30) rewards owed.
            result.m_nextRewardTimeStamp = currentTime.AddDays(1);
            result.m_rewardsRemaining = MonthlyCardManager.DAYS_IN_MONTH;
        }

        return result;
    }

    public static MonthlyCard ConstructFromProfile(string productID)
    {
        MonthlyCard result = new MonthlyCard() { ProductID = productID };
        // TryLoadProfile fills the fields even when nothing is stored, but the card is returned
        // only when the key exists; otherwise the result is null.
        if (result.TryLoadProfile())
        {
            return result;
        }
        return null;
    }

    public void ExtendByMonth()
    {
        // Adds 30 days of rewards without moving NextRewardTime, so the extra days follow the
        // current schedule.
        this.m_rewardsRemaining += MonthlyCardManager.DAYS_IN_MONTH;
    }

    public void ShortenByMonth()
    {
        this.m_rewardsRemaining -= MonthlyCardManager.DAYS_IN_MONTH;
    }


    // Check rewards that should have been collected given the current time.
    enum CheckRewardsBehaviour
    {
        Get, Commit
    }
    public int CheckRewardsDue()
    {
        return CheckRewardsDueInternal(CheckRewardsBehaviour.Get);
    }

    /// <summary>
    /// Counts daily steps from NextRewardTime that fall at or before ProcessedTime, capped by
    /// m_rewardsRemaining. Example: next reward on day 1 at 10:00, processed on day 3 at 12:00, 30
    /// remaining. That gives days 1, 2 and 3, so 3 rewards, and the next reward moves to day 4 at
    /// 10:00.
    /// </summary>
    int CheckRewardsDueInternal(CheckRewardsBehaviour behaviour)
    {
        int rewardCount = 0;
        DateTime nextReward = NextRewardTime;
        for (int i = m_rewardsRemaining; i > 0; i--)
        {
            if (nextReward > ProcessedTime)
            {
                break;
            }
            rewardCount++;
            nextReward = nextReward.AddDays(1);
        }

        // Hard-Set the next reward time stamp
        if (behaviour == CheckRewardsBehaviour.Commit)
        {
            NextRewardTime = nextReward;
        }

        return rewardCount;
    }

    // Give out any rewards that are due (including reward amount).
    public void RewardAllDailyChestsDue(SubscriptionDatabase subDatabase)
    {
        // NextRewardTime is committed before the chests are given, and each RewardDailyChest
        // lowers the remaining count by one.
        int numDaysDue = CheckRewardsDueInternal(CheckRewardsBehaviour.Commit);
        
        if (numDaysDue > 0)
        {
            DKCLog.Log("Days due: {0}", numDaysDue);
            DKCLog.Log("Rewards given at {0}", ProcessedTime);
            for (int i = 0; i < numDaysDue; i++)
            {
                RewardDailyChest(subDatabase);
            }
        }
    }

    void CacheDefinition(SubscriptionDatabase subDatabase)
    {
        // Looked up once. A null result is retried on the next call.
        if (m_definition == null)
        {
            MelriLor.Store.StoreProduct product;

            ManagerCollection.Get<PurchaseManager>().Catalogue.TryGetProduct(ProductID, out product);

            string subID = null;

            if (product != null)
            {
                // The store product's sub_id property names the subscription definition; a missing
                // product or property falls back to UNDEFINED.
                product.Properties.TryGetValue("sub_id", out subID);
            }

            if (subID == null)
            {
                subID = "UNDEFINED";
            }

            m_definition = subDatabase.GetDefinitionByStringId(subID, true);
        }
    }

    // Triggers a single chest reward notification and reduces our reward count.
    public void RewardDailyChest(SubscriptionDatabase subDatabase)
    {
        // The count drops even when no message can be sent below.
        m_rewardsRemaining--;

        CacheDefinition(subDatabase);

        if (m_definition != null && !string.IsNullOrEmpty(m_definition.DailyChestId))
        {
            string localisedProductName = MelriLor.Core.Singleton<MelriLor.Localisation.Localisation>.Instance.Translate("STORE_IAP_NAME_MONTHLY_CARD");
            string message = MelriLor.Core.Singleton<MelriLor.Localisation.Localisation>.Instance.Translate("DAYS_REMAINING");
            // The text uses the count after the decrement. With 8 remaining the count becomes 7,
            // giving the days-remaining line plus the expire-soon line, since 7 is within
            // UPSELL_DAYS. At 0 the top-up line is used instead.
            if (m_rewardsRemaining == 1)
            {
                message = MelriLor.Core.Singleton<MelriLor.Localisation.Localisation>.Instance.Translate("SINGLEDAY_REMAINING");
            }   

            message = string.Format("{0} {1}.", m_rewardsRemaining, message);

            if (m_rewardsRemaining <= MonthlyCardManager.UPSELL_DAYS)
            {
                string lastdaysMessage = MelriLor.Core.Singleton<MelriLor.Localisation.Localisation>.Instance.Translate("MONTHLY_CARD_EXPIRE_SOON");

                if (m_rewardsRemaining == 0)
                {
                    lastdaysMessage = MelriLor.Core.Singleton<MelriLor.Localisation.Localisation>.Instance.Translate("MONTHLY_CARD_TOP_UP");
                }

                message = message + " " + lastdaysMessage;
            }
                
            ClientOnlyInboxMessage inboxMessage = InboxManagerHelpers.MonthlyCardMessage(localisedProductName, message, m_definition.DailyChestId, MESSAGE_DURATION);
            ManagerCollection.Get<InboxManager>().AddClientOnlyMessage(inboxMessage);
        }

        DKCLog.Debug("{0} sent! {1} rewards remaining", ProductID, m_rewardsRemaining);
    }

    public void Cast(SubscriptionDatabase database, ISpellCaster caster)
    {
        // Existing spells are stopped before new ones replace them.
        if (m_spell[0] != null)
        {
            Stop();
        }
        
        CacheDefinition(database);

        if (m_definition != null)
        {
            m_spell[0] = SpellFactory.CreateFromDefinitionID(caster, m_definition.SpellId1);
            m_spell[1] = SpellFactory.CreateFromDefinitionID(caster, m_definition.SpellId2);
            m_spell[2] = SpellFactory.CreateFromDefinitionID(caster, m_definition.SpellId3);
        }
        else
        {
            // Without a definition, spells from an empty ID are made so the spell loops still have
            // three entries, and an error is logged.
            m_spell[0] = SpellFactory.CreateFromDefinitionID(caster, string.Empty);
            m_spell[1] = SpellFactory.CreateFromDefinitionID(caster, string.Empty);
            m_spell[2] = SpellFactory.CreateFromDefinitionID(caster, string.Empty);

            DKCLog.Error("Subscription: No spell definition found for product '{0}'", ProductID);
        }

        DKCLog.Debug("Subscription: Casting {0}", ProductID);

        // OnTimer runs once on each new spell right after it is created.
        for (int i = 0; i < m_spell.Length; ++i)
        {
            m_spell[i].OnTimer();
        }
    }

    public void Stop()
    {
        DKCLog.Debug("Subscription: Stopping {0}", ProductID);

        for (int i = 0; i < m_spell.Length; ++i)
        {
            m_spell[i].StopAllEffects();
        }
    }

    public void UpdateTime(double deltaTime)
    {
        // All three spells advance before any OnTimer call is made.
        for (int i = 0; i < m_spell.Length; ++i)
        {
            m_spell[i].UpdateTime(deltaTime);
        }
        for (int i = 0; i < m_spell.Length; ++i)
        {
            m_spell[i].OnTimer();
        }
    }

    public void AddTime(double deltaTime)
    {
        for (int i = 0; i < m_spell.Length; ++i)
        {
            m_spell[i].AddTime(deltaTime);
        }
        for (int i = 0; i < m_spell.Length; ++i)
        {
            m_spell[i].OnTimer();
        }
    }

    public void SaveProfile()
    {
        DictionaryValue baseValue = KeyValueStorage.GrabDictionary("monthlyCards:card:" + ProductID);
        {
            // BulkClear removes old fields first, so after FinishBulk the stored record holds
            // exactly these three values.
            baseValue.BulkClear();

            baseValue.BulkSet("processedTimeStamp", m_processedTimeStamp);
            baseValue.BulkSet("nextRewardTimeStamp", m_nextRewardTimeStamp);
            baseValue.BulkSet("rewardsRemaining", m_rewardsRemaining);

            baseValue.FinishBulk();
        }
    }

    private bool TryLoadProfile()
    {
        DictionaryValue baseValue;
        bool found = KeyValueStorage.TryGetKeyValue("monthlyCards:card:" + ProductID, out baseValue);
        // Missing fields fall back to the current UTC time and zero rewards, which leaves a card
        // with nothing due.
        m_processedTimeStamp = baseValue.SafeGet("processedTimeStamp", DKCTime.UtcNow);
        m_nextRewardTimeStamp = baseValue.SafeGet("nextRewardTimeStamp", DKCTime.UtcNow);
        m_rewardsRemaining = baseValue.SafeGet("rewardsRemaining", 0);
        return found;
    }

    public static void ClearProfile(string productID)
    {
        DictionaryValue baseValue;
        // Empties the stored record for the product; a missing key is ignored.
        if (KeyValueStorage.TryGetKeyValue("monthlyCards:card:" + productID, out baseValue))
        {
            baseValue.Clear();
        }
    }

}
