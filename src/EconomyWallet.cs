using MelriLor.Core;

/// <summary>
/// A wallet of one of the game's currencies whose changes are tracked with their context.
/// </summary>
public class EconomyWallet : Wallet
{
    public EconomyWallet(Currency currency)
    {
        Currency = currency;
    }

    public Currency Currency { get; private set; }

    public void Add(double amount, EconomyTracking.Context context, string contextId = null)
    {
        Add(amount);
        EconomyTracking.Track(Currency, amount, context, contextId);
    }

    public bool Spend(double cost, EconomyTracking.Context context, string contextId = null)
    {
        if (!Spend(cost))
        {
            return false;
        }
        EconomyTracking.Track(Currency, -cost, context, contextId);
        return true;
    }
}
