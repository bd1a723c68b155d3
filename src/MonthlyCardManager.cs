/*
 * Owns every monthly card and drives its time. A store purchase in the MonthlyCard category
 * creates or extends a card through AddMonthly. Each frame, UpdateTime ticks the spells of cards
 * with rewards left. When m_checkDelayRemaining runs out, it calls AddTime to stamp server time on
 * each card, hand out due chests and remove expired cards. Nothing runs until both the profile and
 * the SubscriptionDatabase have loaded, and CardChanged tells listeners when a card is added,
 * extended or removed.
 */
using System;
using System.Collections.Generic;
using Clicker.Core;
using UnityEngine;
using MelriLor.Core.Storage;

public class MonthlyCardManager : MonoBehaviour, IUpdatable, IProfileDelegate, IDataLoadable, IInitialised
{
    /// <summary>
    /// Rewards added per purchased or extended month.
    /// </summary>
    public static readonly int DAYS_IN_MONTH = 30;
    /// <summary>
    /// Remaining-day threshold at which the expiry and upsell text starts.
    /// </summary>
    public static readonly int UPSELL_DAYS = 7;

    /// <summary>
    /// Raised with the product ID and true on add or extend, and with false on removal.
    /// </summary>
    public Action<string,bool> CardChanged;

    bool m_profileLoaded = false;
    bool m_dataLoaded = false;
    SubscriptionDatabase m_subDatabase;

    List<MonthlyCard> m_monthlyCards = new List<MonthlyCard>();

    /// <summary>
    /// One caster shared by all cards, created on the first spell refresh.
    /// </summary>
    NonCharacterCaster m_caster;

    public void Initialise()
    {
        PurchaseManager.PurchaseSucceeded += AcquireMonthlyCard;
    }

    public void Shutdown()
    {
        PurchaseManager.PurchaseSucceeded -= AcquireMonthlyCard;
    }

    public MonthlyCard GetMonthlyCard(string ID)
    {
        for(int i = 0; i < m_monthlyCards.Count; i++)
        {
            if(m_monthlyCards[i].ProductID == ID)
            {
                return m_monthlyCards[i];
            }
        }
        return null;
    }

    public MonthlyCard GetOrLoadMonthlyCard(string ID)
    {
        MonthlyCard monthlyCard = GetMonthlyCard(ID);
        if (monthlyCard == null)
        {
            DKCLog.Debug("MonthlyCardManager: Monthly Card data added via profile" + ID);
            monthlyCard = MonthlyCard.ConstructFromProfile(ID);
            // ConstructFromProfile returns null when nothing is stored, and that null is not
            // added to the list.
            if (monthlyCard != null)
                m_monthlyCards.Add(monthlyCard);
        }
        return monthlyCard;
    }

    /// <summary>
    /// Recasts every card with rewards left, which restarts its spells, and stops the rest. Does
    /// nothing until both the profile and the data are loaded.
    /// </summary>
    public void RefreshActiveCardSpells()
    {
        if(m_profileLoaded && m_dataLoaded)
        {
            if(m_caster == null)
            {
                m_caster = new NonCharacterCaster();
            }

            for(int i = 0; i < m_monthlyCards.Count; i++)
            {
                MonthlyCard monthlyCard = m_monthlyCards[i];
                if (monthlyCard.DailyRewardsRemaining > 0)
                {
                    DKCLog.Debug("MonthlyCardManager: {0} is active", monthlyCard.ProductID);
                    monthlyCard.Cast(m_subDatabase, m_caster);
                }
                else
                {
                    DKCLog.Debug("MonthlyCardManager: {0} is inactive", monthlyCard.ProductID);
                    monthlyCard.Stop();
                }
            }
        }
    }

#region Profile Events - Time Updates
    /// <summary>
    /// Starts at 0 so the first update after loading checks rewards at once.
    /// </summary>
    double m_checkDelayRemaining = 0.0;
    public void UpdateTime(double deltaTime)
    {
        if (m_profileLoaded && m_dataLoaded)
        {
            m_checkDelayRemaining -= deltaTime;
            if (m_checkDelayRemaining <= 0.0)
            {
                // Checks repeat at most every 600 seconds; UpdateCheckDelay can shorten this to
                // the time until a card's next reward.
                m_checkDelayRemaining = 600.0;
                AddTime(deltaTime);
            }

            // The active cards' perks run, as the subscriptions' do.
            for (int i = 0; i < m_monthlyCards.Count; i++)
            {
                if (m_monthlyCards[i].DailyRewardsRemaining > 0)
                {
                    m_monthlyCards[i].UpdateTime(deltaTime);
                }
            }
        }
    }

    public void AddTime(double deltaTime)
    {
        if (m_profileLoaded && m_dataLoaded)
        {
            // Walks backwards because CheckExpiry may remove the current card from the list.
            for (int i = m_monthlyCards.Count - 1; i >= 0; i--)
            {
                MonthlyCard card = m_monthlyCards[i];
                // Uses server time here whether or not it is trusted.
                m_monthlyCards[i].ProcessedTime = DKCTime.GetCurrentServerTime();
                card.RewardAllDailyChestsDue(m_subDatabase);
                UpdateCheckDelay(card);
                CheckExpiry(card);
            }
        }
    }
    #endregion

    void UpdateCheckDelay(MonthlyCard card)
    {
        // Example: with the next reward 120 seconds away and 600 pending, the delay becomes 120.1,
        // so the check lands just after the reward is due.
        double upcomingTimeUntilReward = (card.NextRewardTime - card.ProcessedTime).TotalSeconds;
        if(upcomingTimeUntilReward < m_checkDelayRemaining)
        {
            m_checkDelayRemaining = upcomingTimeUntilReward + 0.1; // add a little extra time to make sure we always hit the target time.
        }
    }
    
    public void CheckExpiry(MonthlyCard card)
    {
        if (card == null)
            return;
        
        // Expiry waits until server time is trusted, so the card is kept until then.
        if (!DKCTime.ShouldTrustServerTime())
        {
            return;
        }
        
        if (card.DailyRewardsRemaining <= 0)
        {                        
            DKCLog.Debug("{0} expired, removing!", card.ProductID);
            card.Stop();
            MonthlyCard.ClearProfile(card.ProductID);
            m_monthlyCards.Remove(card);            
            
            if (CardChanged!=null)
            {
                CardChanged(card.ProductID, false);
            }
        }
    }

    void AcquireMonthlyCard(MelriLor.Store.StoreProduct product, Chest unused, RewardDefinition unused2)
    {
        if (product.Category == "MonthlyCard")
        {
            AddMonthly(product.Identifier);
        }
    }

    public void AddMonthly(string productID)
    {
        MonthlyCard monthlyCard = GetMonthlyCard(productID);
        if (monthlyCard != null)
        {
            monthlyCard.ExtendByMonth();
            DKCLog.Debug("Extended {0}, next reward at {1}. {2} days remaining", monthlyCard.ProductID, monthlyCard.NextRewardTime, monthlyCard.DailyRewardsRemaining);
        }
        else
        {
            monthlyCard = MonthlyCard.ConstructFromID(productID);
            m_monthlyCards.Add(monthlyCard);
            DKCLog.Debug("Added {0}, next reward at {1}. {2} days remaining. Current time is {3}", monthlyCard.ProductID, monthlyCard.NextRewardTime, monthlyCard.DailyRewardsRemaining, monthlyCard.ProcessedTime);
        }
        // Recasts all active cards, then lets this card's next reward pull the next check earlier.
        RefreshActiveCardSpells();
        UpdateCheckDelay(monthlyCard);
        if (CardChanged != null)
        {
            CardChanged(productID, true);
        }
    }

    #region Profile Events - Load and Save

    public string Id { get { return this.GetType().Name; } }

    public void SaveProfile()
    {
        ListValue baseValue = KeyValueStorage.GrabList("monthlyCards:ids");
        {
            baseValue.BulkClear();

            for (int i = 0; i < m_monthlyCards.Count; i++)
            {
                baseValue.Add(m_monthlyCards[i].ProductID);
            }

            baseValue.FinishBulk();
        }

        for (int i = 0; i < m_monthlyCards.Count; i++)
        {
            m_monthlyCards[i].SaveProfile();
        }
    }

    public void LoadProfile()
    {
        ListValue cardList;
        if (KeyValueStorage.TryGetKeyValue("monthlyCards:ids", out cardList))
        {
            for (int i = 0; i < cardList.Count; i++)
            {
                // GetOrLoadMonthlyCard skips IDs already in the list, so a repeated ID does not
                // add a second card.
                GetOrLoadMonthlyCard((string)cardList[i]);
            }
        }
    }

    public void PostLoadProfile()
    {
        // LoadData does not refresh spells, so they start here only if the database has already
        // loaded.
        m_profileLoaded = true;
        RefreshActiveCardSpells();
    }
    #endregion

    #region Data Events - Load and Save

    public void LoadData(IDataLoader loader)
    {
        loader.Load("Data/SubscriptionDatabase", ref m_subDatabase);
        // The data flag is set only when the load produced a database.
        if (m_subDatabase != null)
        {
            m_dataLoaded = true;
        }
    }
    #endregion
}
