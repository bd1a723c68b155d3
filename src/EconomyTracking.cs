using System;

/// <summary>
/// Where currency comes from and goes to, for the economy log; the totals gained and spent of each
/// currency, and the chests and collectables gained, are counted in TrackingStorage.
/// </summary>
public static class EconomyTracking
{
    public enum Context
    {
        None,
        AI_Defence,
        Calendar_Reward,
        Courier,
        Energy_Bonus,
        FOMO,
        FOMO_Purchase,
        IAP,
        Inbox,
        LeaderboardChest,
        Monster_Leveling,
        Monthly_Card_Inbox_Message,
        Prestige_Event,
        PvP_Attack,
        PvP_Defence,
        PvP_Event,
        PvP_Key_Chest,
        Raid_Steal
    }

    /// <summary>
    /// The product of the last in-app purchase: the context id of IAP changes tracked without one.
    /// </summary>
    public static string LastIAPId;

    /// <summary>
    /// An id added to the next tracked change only (the collectable a FOMO spend buys).
    /// </summary>
    public static string AdditionalContextId;

    public static void Track(Currency currency, double amount, Context context, string contextId)
    {
        if (context == Context.IAP && contextId == null)
        {
            contextId = LastIAPId;
        }
        if (AdditionalContextId != null)
        {
            contextId = contextId + ";" + AdditionalContextId;
            AdditionalContextId = null;
        }
        DKCLog.Debug("Economy: {0} {1} ({2} {3})", currency, amount, context, contextId);
        Count(TrackingStorage.GetOverallCurrencyKey(currency, amount < 0 ? TrackingStorage.CurrencyChange.Spend : TrackingStorage.CurrencyChange.Gain), Math.Abs(amount));
    }

    public static void LTECollectableGained(string collectableId, Context context, string contextId)
    {
        DKCLog.Debug("Economy: collectable {0} ({1} {2})", collectableId, context, contextId);
        Count(TrackingStorage.GetOverallCollectableKey(collectableId, TrackingStorage.CurrencyChange.Gain), 1);
    }

    public static void FinalLeaderboardRewardGained(Chest chest, int tier, Context context)
    {
        DKCLog.Debug("Economy: chest {0} for tier {1} ({2})", chest.Definition.ID, tier, context);
        Count(TrackingStorage.GetOverallChestKey(chest, TrackingStorage.CurrencyChange.Gain), 1);
    }

    private static void Count(string key, double amount)
    {
        TrackingStorage.SetDouble(key, TrackingStorage.GetDouble(key) + amount);
    }
}
