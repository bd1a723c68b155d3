using System.Collections.Generic;

/// <summary>
/// The amounts a reward gives once rolled: each currency, and the monsters, traps and spell cards.
/// A null list starts empty, so callers can add to it.
/// </summary>
public class RewardContent
{
    public double SoftCurrency;
    public int PremiumCurrency;
    public int PrestigeCurrency;
    public int RaidKeysCurrency;
    public int PoisonCurrency;
    public List<CharacterReward> Characters;
    public List<CharacterReward> Traps;
    public List<CharacterReward> Spells;

    public RewardContent(double softCurrency, int premiumCurrency, int prestigeCurrency, int raidKeysCurrency, int poisonCurrency, List<CharacterReward> characters, List<CharacterReward> traps, List<CharacterReward> spells)
    {
        SoftCurrency = softCurrency;
        PremiumCurrency = premiumCurrency;
        PrestigeCurrency = prestigeCurrency;
        RaidKeysCurrency = raidKeysCurrency;
        PoisonCurrency = poisonCurrency;
        Characters = characters ?? new List<CharacterReward>();
        Traps = traps ?? new List<CharacterReward>();
        Spells = spells ?? new List<CharacterReward>();
    }

    /// <summary>
    /// Adds the other content's currencies and collectables to this one.
    /// </summary>
    public void AddContents(RewardContent other)
    {
        SoftCurrency += other.SoftCurrency;
        PremiumCurrency += other.PremiumCurrency;
        PrestigeCurrency += other.PrestigeCurrency;
        RaidKeysCurrency += other.RaidKeysCurrency;
        PoisonCurrency += other.PoisonCurrency;
        Characters.AddRange(other.Characters);
        Traps.AddRange(other.Traps);
        Spells.AddRange(other.Spells);
    }
}
