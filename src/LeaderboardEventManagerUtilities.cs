using AppServer;

/// <summary>
/// Tier and reward look-ups for leaderboard entries, in the events LeaderboardEventManager holds.
/// </summary>
public static class LeaderboardEventManagerUtilities
{
    /// <summary>
    /// The local player's tier in the current event; 0 when unranked.
    /// </summary>
    public static int GetLocalPlayerCurrentTierID()
    {
        return ManagerCollection.Get<LeaderboardEventManager>().CurrentTier;
    }

    /// <summary>
    /// The tier the entry's rank falls in, in the entry's event; null when that event is unknown or
    /// the entry is unranked.
    /// </summary>
    public static LeaderboardTier GetTierFromServerLeaderboardEntry(LeaderboardEntry entry)
    {
        TopEmployeeEvent lbEvent = GetEvent(entry);
        return lbEvent == null || lbEvent.Tiers == null ? null : lbEvent.GetTierForRank(entry.rank);
    }

    public static int GetTierIdFromLeaderboardEntry(LeaderboardEntry entry)
    {
        LeaderboardTier tier = GetTierFromServerLeaderboardEntry(entry);
        return tier == null ? 0 : tier.Tier;
    }

    /// <summary>
    /// The final reward of the entry's tier in its event.
    /// </summary>
    public static LeaderboardDailyReward GetFinalRewardFromLeaderboardEntry(LeaderboardEntry entry)
    {
        TopEmployeeEvent lbEvent = GetEvent(entry);
        return lbEvent == null ? null : lbEvent.GetFinalRewardForTier(GetTierIdFromLeaderboardEntry(entry));
    }

    static TopEmployeeEvent GetEvent(LeaderboardEntry entry)
    {
        LeaderboardEventManager manager = ManagerCollection.Get<LeaderboardEventManager>();
        foreach (TopEmployeeEvent lbEvent in manager.ServerEvents)
        {
            if (lbEvent.ID == entry.EventID)
            {
                return lbEvent;
            }
        }
        return null;
    }
}
