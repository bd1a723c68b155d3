/// <summary>
/// What one granted reward was: a currency, or a monster, trap or spell card that was new to the
/// collection or a duplicate of one already owned.
/// </summary>
public enum PendingRewardType
{
    SoftCurrency,
    PremiumCurrency,
    PrestigeCurrency,
    RaidKeyCurrency,
    PoisonCurrency,
    NewCharacter,
    DuplicateCharacter,
    NewTrap,
    DuplicateTrap,
    NewSpellCard,
    DuplicateSpellCard
}
