/// <summary>
/// The game's currencies; NumCurrencies counts them and marks an unset currency.
/// </summary>
public enum Currency
{
    SoftCurrency,
    PremiumCurrency,
    PrestigeCurrency,
    RaidKeyCurrency,
    PoisonCurrency,
    NumCurrencies
}
