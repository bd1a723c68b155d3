using MelriLor.Store;

/// <summary>
/// Shown once a purchase has gone through: thanks the player for the product (and the offer it came
/// from); when a reward comes with it, closing the popup lets the purchase hand it out.
/// </summary>
public class ThankYouPopup : Popup
{
    public StoreProduct Product { get; private set; }
    public LimitedTimeOffer Offer { get; private set; }
    public bool HasReward { get; private set; }

    public void Initialise(StoreProduct product, LimitedTimeOffer offer, bool hasReward)
    {
        Product = product;
        Offer = offer;
        HasReward = hasReward;
    }
}
