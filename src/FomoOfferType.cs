/// <summary>
/// What a FOMO offer sells. Offers are saved by this number, so None, the empty slot, stays 0;
/// MAX ends the loops over the types.
/// </summary>
public enum FomoOfferType
{
    None,
    Character,
    Trap,
    SpellCard,
    MAX
}
