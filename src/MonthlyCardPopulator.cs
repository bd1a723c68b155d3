/*
 * Fills a monthly card store entry from a StoreProduct. It reads the product's "key" and "sub_id"
 * properties and looks up two chests: the subscription's daily chest and the product's own chest.
 * From these it shows the immediate currency amount and the 30-day total. It then shows either a
 * purchase area or a remaining-days area, depending on whether MonthlyCardManager already holds a
 * card for this product. While a card is held and its daily chest exists, RefreshTime counts down
 * to the next payout and calls Populate again once that time is reached.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections.Generic;

using MelriLor.Core;
using MelriLor.Localisation;
using MelriLor.PCubed;
using MelriLor.PCubed.Services;
using MelriLor.Store;

// ----------------------------------------------------------------------------
// MonthlyCardPopulator
//
// ----------------------------------------------------------------------------
public class MonthlyCardPopulator : MonoBehaviour
{
    /// <summary>
    /// Multiplier for the total-return text; a daily reward of 100 premium currency shows as 3000.
    /// </summary>
    const int DAYS = 30;

    [SerializeField]
    private string m_expectedProductIdentifier;

    [SerializeField]
    private LocaliseText m_titleText;

    [SerializeField]
    private Text m_subtitleText;

    [SerializeField]
    private Text m_nowText;

    [SerializeField]
    private Text m_totalText;

    [SerializeField]
    private StoreItemText m_costText;

    [SerializeField]
    private GameObject m_extendText;

    // Right area
    [Header("Right Areas")]

    [SerializeField]
    private GameObject m_normalArea;

    [SerializeField]
    private GameObject m_remainingArea;

    [SerializeField]
    private Text m_daysRemaining;

    [SerializeField]
    private Text m_nextPayoutTime;

    [SerializeField]
    private DKCButton m_collectButton;

    // Local vars
    bool        m_haveCard;
    System.DateTime m_nextPayout;
    /// <summary>
    /// Last seconds value written to the countdown text, so the text is only rewritten when the
    /// value changes.
    /// </summary>
    double      m_displayedSecondsRemaining;

    StoreProduct m_product;
    MonthlyCardManager m_manager;

    public string ExpectedProductIdentifier
    {
        get { return m_expectedProductIdentifier; }
    }

    /// <summary>
    /// Must run before RefreshTime, Purchase or Collect, since it sets m_product and m_manager,
    /// which those use.
    /// </summary>
    public void Populate( StoreProduct product )
    {
        m_manager = ManagerCollection.Get<MonthlyCardManager>();
        m_product = product;

        string characterKey;
        // A product without a "key" property still gets a title, using the literal key "NOT
        // AVAILABLE".
        if ( !product.Properties.TryGetValue( "key", out characterKey ) )
        {
            characterKey = "NOT AVAILABLE";
        }
        m_titleText.SetKey( characterKey );

        string subscriptionID;
        product.Properties.TryGetValue( "sub_id", out subscriptionID );

        // Without a sub_id no subscription or daily chest can be found, so the whole entry is
        // hidden and nothing else is filled in.
        if ( subscriptionID == null )
        {
            DKCLog.Error( "No sub_id defined for " + product.Identifier + "!" );
            this.Hide();
            return;
        }

        ChestManager chestManager = ManagerCollection.Get<ChestManager>();
        RewardManager rewardManager = ManagerCollection.Get<RewardManager>();
        SubscriptionManager subscriptionManager = ManagerCollection.Get<SubscriptionManager>();

        SubscriptionDefinition def = subscriptionManager.Database.GetDefinitionByStringId( subscriptionID, true );
        ChestDefinition chestDef = chestManager.GetChestDefinition( def.DailyChestId );

        // The daily chest's reward drives the total; the chest loaded from the product drives the
        // immediate amount, and either text is left untouched if its reward is missing.
        RewardDefinition simpleReward = null;
        if ( chestDef != null )
        {
            simpleReward = rewardManager.FindReward( chestDef.RewardID );
        }

        Chest c;
        RewardDefinition fancyReward = null;
        if ( PurchaseManager.LoadChestFromProduct( m_product, out c ) )
        {
            fancyReward = rewardManager.FindReward( c.Definition.RewardID );
        }

        if ( fancyReward != null && m_nowText != null )
        {
            m_nowText.Show();
            // Just daily reward for the purchase
            m_nowText.text = fancyReward.PremiumCurrencyMax.CurrencyToString().ToString();
        }
        if ( simpleReward != null && m_totalText != null )
        {
            m_totalText.Show();
            // Days * Daily reward for the total return
            m_totalText.text = ( simpleReward.PremiumCurrencyMax * DAYS ).CurrencyToString().ToString();
        }

        // Populate header text
        m_costText.PopulateText( m_product, null );

        MonthlyCard card = m_manager.GetMonthlyCard( product.Identifier );
        m_haveCard = ( card != null );

        m_normalArea.SetVisible( !m_haveCard );
        m_remainingArea.SetVisible( m_haveCard );

        m_extendText.SetVisible( m_haveCard );

        // Populate can run again from RefreshTime or an outside caller, so any running countdown
        // is stopped first to avoid stacking repeated invokes.
        CancelInvoke( "RefreshTime" );
        if ( m_haveCard )
        {
            if ( m_subtitleText != null )
            {
                SubscriptionPopulator.SetSubtitleText( m_subtitleText );
            }
            m_daysRemaining.Show();
            m_daysRemaining.SetText( card.DailyRewardsRemaining.ToString() );

            if ( chestDef != null )
            {
                m_nextPayoutTime.Show();
                m_nextPayout = card.NextRewardTime;
                // RefreshTime clamps remaining time to zero or more, so -1 never matches and the
                // first tick always writes the text.
                m_displayedSecondsRemaining = -1;
                // First tick after half a second, then every tenth of a second, until the next
                // CancelInvoke.
                InvokeRepeating( "RefreshTime", 0.5f, 0.1f );
            }
            else
            {
                m_nextPayoutTime.Hide();
            }
        }
        else
        {
            if ( m_subtitleText != null )
            {
                m_subtitleText.text = Singleton<Localisation>.Instance.Translate( "SUBSCRIPTION_SUBTITLE" );
            }

            m_daysRemaining.Hide();
            m_nextPayoutTime.Hide();
        }

        // Collect is only enabled while a customer support inbox message carries the monthly card
        // reward flag.
        m_collectButton.SetState( CardMessagesExist() ? DKCButton.ButtonStates.Enabled : DKCButton.ButtonStates.Locked );
    }

    /// <summary>
    /// Uses the computed server time when the time service reports it reliable, otherwise the local
    /// UTC clock.
    /// </summary>
    private void RefreshTime()
    {
        if ( m_haveCard )
        {
            // Update time until refresh
            System.DateTime now = DKCTime.UtcNow;

            TimeService timeService = CoreObjectManager.ServiceManager.GetService<TimeService>();
            if ( timeService.ServerTimeReliability == TimeService.Reliability.TimeReliable )
            {
                now = timeService.ComputedCurrentServerTime;
            }

            System.TimeSpan remainingTime = m_nextPayout - now;
            // A payout time already in the past shows as zero rather than a negative span.
            if ( m_nextPayout < now )
            {
                remainingTime = System.TimeSpan.Zero;
            }

            if ( remainingTime.TotalSeconds != m_displayedSecondsRemaining )
            {
                m_displayedSecondsRemaining = remainingTime.TotalSeconds;
                m_nextPayoutTime.SetText( TimeFormatter.TimeToString( remainingTime, 0 ) );
            }

            // Reaching zero rebuilds the entry, which cancels this invoke and restarts it from the
            // card's current next reward time.
            if ( remainingTime.TotalSeconds <= 0 )
            {
                Populate( m_product );
            }
        }
    }

    /// <summary>
    /// Scans customer support messages only and stops at the first one with the monthly card reward
    /// flag toggled.
    /// </summary>
    private bool CardMessagesExist()
    {
        InboxManager inboxManager = ManagerCollection.Get<InboxManager>();
        List<IInboxMessage> cardMessages = inboxManager.GetMessages( InboxMessageType.CustomerSupport );
        for ( int i = 0; i < cardMessages.Count; ++i )
        {
            if ( cardMessages[i].IsBoolToggled( InboxManager.Fields.MonthlyCardReward ) )
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Purchases the product stored by the last Populate call, with empty analytics data, and
    /// records a monetization button press.
    /// </summary>
    public void Purchase()
    {
        ManagerCollection.Get<PurchaseManager>().PurchaseProduct( m_product, new PurchaseManager.PurchaseAnalyticsData() );
		Singleton<Tracking>.Instance.SendButtonActionEvent( FunnelData.FunnelType.Monetization, Tracking.Button.PressesButton );
	}

    /// <summary>
    /// Claims every reward message in the inbox, not only monthly card ones.
    /// </summary>
    public void Collect()
    {
        ManagerCollection.Get<InboxManager>().ClaimAllRewardMessages();
    }
}
