using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One offer of the FOMO store: the collectable (the event's override one when there is an
/// override), its price in raid keys and the stock left. Pressing it opens the purchase
/// confirmation; a sold out or empty offer cannot be bought.
/// </summary>
public class FomoItemPopulator : MonoBehaviour
{
    [SerializeField]
    private CollectablePopulator m_collectablePopulator;
    [SerializeField]
    private Text m_priceText;
    [SerializeField]
    private Text m_stockText;
    [SerializeField]
    private DKCButton m_buyButton;

    private FomoStoreManager m_fomoManager;
    private FomoOffer m_offer;
    private LimitedTimeOfferFactory.FomoRewardOverride m_offerOverride;

    public void Initialise(FomoStoreManager fomoManager, FomoOffer offer, LimitedTimeOfferFactory.FomoRewardOverride offerOverride)
    {
        m_fomoManager = fomoManager;
        m_offer = offer;
        m_offerOverride = offerOverride;

        ICollectable collectable = offerOverride != null && offerOverride.Collectable != null ? offerOverride.Collectable : offer.Collectable;
        gameObject.SetVisible(collectable != null);
        if (collectable == null)
        {
            return;
        }

        int stockLeft = StockLeft();
        m_collectablePopulator.Populate(collectable);
        m_priceText.SetText(FomoStoreManager.GetPriceForOffer(offer).ToString());
        m_stockText.SetText(stockLeft.ToString());
        m_buyButton.SetState(stockLeft > 0 ? DKCButton.ButtonStates.Normal : DKCButton.ButtonStates.Disabled);
    }

    public void OnBuyPressed()
    {
        if (m_offer != null && m_offer.Collectable != null && StockLeft() > 0)
        {
            m_fomoManager.OpenPurchaseConfirmation(m_offer, m_offerOverride);
        }
    }

    private int StockLeft()
    {
        return FomoStoreManager.GetMaxStockForOffer(m_offer) - m_offer.PurchaseCount;
    }
}
