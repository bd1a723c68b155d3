namespace Clicker.Core
{
    /// <summary>
    /// A room's rarity, raised by its level; Count stands for "no rarity" where one is returned.
    /// </summary>
    public enum CurrencyGeneratorRarity
    {
        Bronze,
        Silver,
        Gold,
        Platinum,
        Count
    }
}
