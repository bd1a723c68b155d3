using System;
using System.Collections.Generic;
using MelriLor.PCubed.Services;

/// <summary>
/// A leaderboard reward for one day of an event: the chest a tier earns, the rank it was earned at
/// and the rank before; the event's last reward is its final reward.
/// {"day", "chest_id", "tier", "rank", "prev_rank", "final"}
/// </summary>
public class LeaderboardDailyReward
{
    public int Day;
    public string ChestID;
    public int Tier;
    public int Rank;
    public int PreviousRank;
    public bool IsFinalReward;

    public static LeaderboardDailyReward Parse(IDictionary<string, object> data)
    {
        var reward = new LeaderboardDailyReward();
        object value;
        if (data.TryGetValue("day", out value))
        {
            reward.Day = Convert.ToInt32(value);
        }
        if (data.TryGetValue("chest_id", out value))
        {
            reward.ChestID = value as string;
        }
        if (data.TryGetValue("tier", out value))
        {
            reward.Tier = Convert.ToInt32(value);
        }
        if (data.TryGetValue("rank", out value))
        {
            reward.Rank = Convert.ToInt32(value);
        }
        if (data.TryGetValue("prev_rank", out value))
        {
            reward.PreviousRank = Convert.ToInt32(value);
        }
        if (data.TryGetValue("final", out value))
        {
            reward.IsFinalReward = Convert.ToBoolean(value);
        }
        return reward;
    }

    /// <summary>
    /// A reward item of an event's ranked result, at the tier the player's rank reached.
    /// </summary>
    public static LeaderboardDailyReward Parse(LimitedTimeEventService.RankedRewardResult result, IDictionary<string, object> rewardData, int tier)
    {
        var reward = Parse(rewardData);
        reward.Tier = tier;
        reward.Rank = (int)result.Rank;
        return reward;
    }
}
