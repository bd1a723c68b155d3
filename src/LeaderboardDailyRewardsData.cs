using System;
using System.Collections.Generic;

/// <summary>
/// An event's rewards for the player: today's reward per tier, the rewards earned and not yet
/// claimed, the final reward per tier, and when the next daily payout comes.
/// {"next_ts", "today": [...], "unclaimed": [...], "final": [...]}, each reward as
/// LeaderboardDailyReward reads it.
/// </summary>
public class LeaderboardDailyRewardsData
{
    public long NextRewardTimeStamp;
    public List<LeaderboardDailyReward> TodaysDailyRewards;
    public List<LeaderboardDailyReward> UnclaimedDailyRewards;
    public List<LeaderboardDailyReward> FinalRewards;

    public static LeaderboardDailyRewardsData Parse(IDictionary<string, object> data)
    {
        var rewards = new LeaderboardDailyRewardsData();
        object value;
        if (data.TryGetValue("next_ts", out value))
        {
            rewards.NextRewardTimeStamp = Convert.ToInt64(value);
        }
        rewards.TodaysDailyRewards = ParseList(data, "today");
        rewards.UnclaimedDailyRewards = ParseList(data, "unclaimed");
        rewards.FinalRewards = ParseList(data, "final");
        return rewards;
    }

    static List<LeaderboardDailyReward> ParseList(IDictionary<string, object> data, string key)
    {
        var list = new List<LeaderboardDailyReward>();
        object value;
        if (data.TryGetValue(key, out value) && value is List<object> entries)
        {
            foreach (object entry in entries)
            {
                list.Add(LeaderboardDailyReward.Parse((IDictionary<string, object>)entry));
            }
        }
        return list;
    }
}
