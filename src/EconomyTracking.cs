/// <summary>
/// Where currency comes from and goes to, for the economy log.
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

    public static void Track(Currency currency, double amount, Context context, string contextId)
    {
        DKCLog.Debug("Economy: {0} {1} ({2} {3})", currency, amount, context, contextId);
    }
}
