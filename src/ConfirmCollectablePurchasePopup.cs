/// <summary>
/// Asks the player to confirm buying a FOMO offer for its price in raid keys; confirming closes the
/// popup and buys it through FomoStoreManager, which opens the not-enough-keys popup when the keys
/// are short.
/// </summary>
public class ConfirmCollectablePurchasePopup : Popup
{
    public FomoOffer Offer { get; private set; }
    public LimitedTimeOfferFactory.FomoRewardOverride OfferOverride { get; private set; }

    /// <summary>
    /// What is bought: the override's collectable when it has one, else the offer's.
    /// </summary>
    public ICollectable Collectable
    {
        get { return OfferOverride != null && OfferOverride.Collectable != null ? OfferOverride.Collectable : Offer.Collectable; }
    }

    public int Price
    {
        get { return FomoStoreManager.GetPriceForOffer(Offer); }
    }

    public void Populate(FomoOffer offer, LimitedTimeOfferFactory.FomoRewardOverride offerOverride)
    {
        Offer = offer;
        OfferOverride = offerOverride;
    }

    public void ConfirmPressed()
    {
        Close();
        ManagerCollection.Get<FomoStoreManager>().PurchaseOffer(Offer, OfferOverride);
    }
}
