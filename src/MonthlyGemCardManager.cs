/*
 * Tracks the card with product ID MonthlyCard to decide when renewal upsells can show. CardChanged
 * from MonthlyCardManager caches the card and arms or clears the upsell flags.
 * DailyRewardsRemaining reads 0 whenever no card is cached. The two ready flags are saved with the
 * profile; the collected flag is not.
 */
using UnityEngine;

using MelriLor.Core.Storage;
using MelriLor.Store;

public class MonthlyGemCardManager : MonoBehaviour, IInitialised, IProfileDelegate
{
    public const string MonthlyCardID = "MonthlyCard";

    bool m_daysLeftUpsellReady = false;
    public bool DaysLeftUpsellReady
    {
        get { return m_daysLeftUpsellReady; }
        set { m_daysLeftUpsellReady = value; }
    }

    bool m_expireUpsellReady = false;
    public bool ExpireUpsellReady
    {
        get { return m_expireUpsellReady; }
        set { m_expireUpsellReady = value; }
    }

    /// <summary>
    /// Set by other code; ShowDaysLeftUpsell requires it and clears it on every call.
    /// </summary>
    bool m_daysHaveBeenCollected = false;
    public bool DaysHaveBeenCollected
    {
        get { return m_daysHaveBeenCollected; }
        set { m_daysHaveBeenCollected = value; }
    }

    MonthlyCard m_card = null;

    public int DailyRewardsRemaining
    {
        get
        {
            if(m_card != null)
            {
                return m_card.DailyRewardsRemaining;
            }
            return 0;
        }
    }

    public void Initialise()
    {
        ManagerCollection.Get<MonthlyCardManager>().CardChanged += HandleCardChanged;
    }

    public void Shutdown()
    {
        ManagerCollection.Get<MonthlyCardManager>().CardChanged -= HandleCardChanged;
    }

    public void HandleCardChanged(string ID, bool active)
    {
        if(ID == MonthlyCardID)
        {
            if (active)
            {
                m_card = ManagerCollection.Get<MonthlyCardManager>().GetMonthlyCard(MonthlyCardID);
                m_daysLeftUpsellReady = true;
                m_daysHaveBeenCollected = false;
                m_expireUpsellReady = true;
            }
            else
            {
                // The expire flag stays set, so once the card is removed CanShowExpireUpsell
                // becomes true because the count reads 0.
                m_card = null;
                m_daysLeftUpsellReady = false;
                m_daysHaveBeenCollected = false;
            }

            Tracking.TrackUserGroupAnalytics ();
        }
    }

    public void ShowDaysLeftUpsell()
    {
        // Shows at most once per arming, with 1 to UPSELL_DAYS days left, and only when the store
        // has pricing. The ready flag is used up even when pricing is missing.
        if (m_daysLeftUpsellReady && m_daysHaveBeenCollected && DailyRewardsRemaining > 0 && DailyRewardsRemaining <= MonthlyCardManager.UPSELL_DAYS)
        {
            m_daysLeftUpsellReady = false;

			if (this.PricingAvailable ()) 
			{
				StartCoroutine(MonthlyCardUpsellPopup.ShowCoroutine(this, m_card.DailyRewardsRemaining));	
			}
        }

        m_daysHaveBeenCollected = false;
    }

	public bool PricingAvailable()
	{
		PurchaseManager catalogue = ManagerCollection.Get<PurchaseManager>();
		string monthlyCardCategory = MonthlyCardID;

		// Returns true when any catalogue product in the MonthlyCard category carries pricing
		// information.
		for (int x = 0; x < catalogue.Catalogue.Products.Count; ++x)
		{
			StoreProduct product = catalogue.Catalogue.Products[x];
			if ((product.Category == monthlyCardCategory) && (product.PurchaseInformation != null) && (product.PurchaseInformation.Pricing != null))
			{
				return true;
			}
		}

		return false;
	}

    public bool CanShowExpireUpsell()
    {
        return m_expireUpsellReady && DailyRewardsRemaining == 0;
    }

    public bool CanShowDaysLeftUpsell()
    {
        return m_daysLeftUpsellReady && DailyRewardsRemaining > 0 && DailyRewardsRemaining < MonthlyCardManager.UPSELL_DAYS;
    }

    #region IProfileDelegate
    public string Id { get { return this.GetType().Name; } }

    public void SaveProfile()
    {
        KeyValueStorage.SetValue("MonthlyGemCardManager.DaysLeftUpsellIsReady", m_daysLeftUpsellReady);
        KeyValueStorage.SetValue("MonthlyGemCardManager.ExpireUpsellIsReady", m_expireUpsellReady);
    }

    public void LoadProfile()
    {
        m_daysLeftUpsellReady = (bool)KeyValueStorage.GetValue("MonthlyGemCardManager.DaysLeftUpsellIsReady", false);
        m_expireUpsellReady = (bool)KeyValueStorage.GetValue("MonthlyGemCardManager.ExpireUpsellIsReady", false);
    }

    public void PostLoadProfile()
    {
        // Relinks the card after load; it stays null if the manager holds no such card.
        m_card = ManagerCollection.Get<MonthlyCardManager>().GetMonthlyCard(MonthlyCardID);
    }
    #endregion
}
