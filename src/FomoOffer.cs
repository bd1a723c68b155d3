/// <summary>
/// One slot of the daily FOMO store: the collectable on offer, kept by its type and id, and how
/// many times it was bought this cycle, which raises its price.
/// </summary>
public class FomoOffer
{
    public FomoOfferType Type { get; set; }
    public string Id { get; set; }
    public ICollectable Collectable { get; set; }
    public int PurchaseCount { get; set; }

    /// <summary>
    /// Empties the slot.
    /// </summary>
    public void Clear()
    {
        Type = FomoOfferType.None;
        Id = null;
        Collectable = null;
        PurchaseCount = 0;
    }
}
