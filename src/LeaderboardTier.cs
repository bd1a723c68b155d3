using System;
using System.Collections.Generic;

/// <summary>
/// A prize tier of a leaderboard event: the ranks from MinRank to MaxRank; the bottom tier has no
/// upper rank. {"tier", "min_rank", "max_rank"}
/// </summary>
public class LeaderboardTier
{
    public int Tier;
    public int MinRank;
    public int MaxRank = int.MaxValue;

    public bool IsBottomTier
    {
        get { return MaxRank == int.MaxValue; }
    }

    public static LeaderboardTier Parse(IDictionary<string, object> data)
    {
        var tier = new LeaderboardTier();
        object value;
        if (data.TryGetValue("tier", out value))
        {
            tier.Tier = Convert.ToInt32(value);
        }
        if (data.TryGetValue("min_rank", out value))
        {
            tier.MinRank = Convert.ToInt32(value);
        }
        if (data.TryGetValue("max_rank", out value) && value != null)
        {
            tier.MaxRank = Convert.ToInt32(value);
        }
        return tier;
    }
}
