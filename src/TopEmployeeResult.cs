/*
 * Holds one leaderboard event's outcome for the local user: their own entry, the top three
 * entries, and the event whose unclaimed final reward makes the result claimable. It starts with a
 * placeholder user entry. SetEvent attaches the event and copies its leaderboard.
 * ParsePCubedResult fills in the user's rank and score from a service result and rebuilds the
 * event's reward data. ParsePCubedResult reads Event, so SetEvent must run before it. IsReady
 * needs both an unclaimed final reward and a loaded leaderboard.
 */
using System.Collections.Generic;
using UnityEngine;
using MelriLor.Core;
using MelriLor.PCubed.Services;
using AppServer;

public class TopEmployeeResult
{
    private bool m_leaderboardReady;

	public TopEmployeeResult(long eventID, long localUserId, int messageId)
	{
        RewardMessageID = messageId;
		EventID = eventID;
		TopScores = new List<LeaderboardEntry>(3);
		UserScore = new LeaderboardEntry(localUserId, 0, string.Empty, 0, 1);
        m_leaderboardReady = false;
    }

	public LeaderboardDailyReward FinalReward { get { return Event != null ? Event.UnclaimedFinalReward : null; } }
    public bool HasReward { get { return FinalReward != null; } }
    public List<LeaderboardEntry> TopScores { get; private set; }
    public int RewardMessageID { get; private set; }
    public long EventID { get; private set; }
    public TopEmployeeEvent Event { get; private set; }
    public LeaderboardEntry UserScore { get; private set; }
    public bool Displayed { get; set; }
    public bool IsReady { get { return HasReward && m_leaderboardReady; } }

    public void SetEvent(TopEmployeeEvent lbEvent, LeaderboardEntry userState)
    {
        Event = lbEvent;

        if (userState != null)
        {
            UserScore = userState;
            // If no tier matches, the entry keeps its existing Tier. GetTierForRank returns null
            // for ranks 0 and below and falls back to the last tier when no range matches.
            var tier = lbEvent.GetTierForRank(userState.rank);
            if (tier != null)
            {
                UserScore.Tier = tier.Tier;
            }
        }

        LoadLeaderboardData(Event.LeaderboardEntries);
    }

    public void LoadLeaderboardData(IList<LeaderboardEntry> leaderboard)
    {
		TopScores.Clear();
		for (int i = 0; i < leaderboard.Count; ++i)
		{
			var entry = leaderboard[i];
			// Keeps entries ranked below 4 and then sorts them by the entry type's own ordering;
			// the list's initial capacity of 3 is not a limit.
			if (entry.rank < 4)
			{
				TopScores.Add(entry);
			}
		}

        TopScores.Sort();
        m_leaderboardReady = true;
    }

    public void ParsePCubedResult(LimitedTimeEventService.RankedRewardResult result)
    {
		var partition = (int)(result.Partition != null ? result.Partition : 1);
		var rank = (int)result.Rank;
		UserScore.rank = rank;
		UserScore.score = result.Score;
		UserScore.EventID = EventID;
		UserScore.IsLocalScore = true;
		// The tier is derived from the entry after its rank and score are updated.
		UserScore.Tier = LeaderboardEventManagerUtilities.GetTierIdFromLeaderboardEntry(UserScore);

        var tehDaRewards = new LeaderboardDailyRewardsData();
        // Each tier keeps the event's final reward; the player's own are added to them.
        tehDaRewards.FinalRewards = new List<LeaderboardDailyReward>(Event.FinalRewards ?? new List<LeaderboardDailyReward>());

        // If there are any rewards at all.
        if (result.Reward != null && result.Reward.Items.Count > 0)
        {
            // Each reward item is parsed at the user's tier and added to both lists.
            // SetDailyRewardsData clears the final reward first; if the last unclaimed item is a
            // final reward, it moves the first such item out of the list into
            // UnclaimedFinalReward, which HasReward checks. When there are no items, the unclaimed
            // list isn't assigned here.
            tehDaRewards.UnclaimedDailyRewards = new List<LeaderboardDailyReward>();
            for (int i = 0; i < result.Reward.Items.Count; ++i)
            {
                var rewardData = result.Reward.Items[i].Data;
                var ltr = LeaderboardDailyReward.Parse(result, rewardData, UserScore.Tier);
                tehDaRewards.FinalRewards.Add(ltr);
                tehDaRewards.UnclaimedDailyRewards.Add(ltr);
            }
        }

        Event.SetDailyRewardsData(tehDaRewards);
    }
}
