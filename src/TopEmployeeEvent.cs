using System;
using System.Collections.Generic;
using UnityEngine;
using MelriLor.Core;
using MelriLor.PCubed.Services;
using MelriLor.Core.Storage;
using AppServer;
#if UNITY_EDITOR
#endif


public class TopEmployeeEvent
{
	public TopEmployeeEvent()
	{
		
	}

	private int				m_iD;
	private long 			m_eventEndTimestamp;
	private long 			m_eventLength;
	private string			m_eventName;
	private List<LeaderboardTier> m_tiers;
	private List<LeaderboardEntry> m_leaderboardEntries;
	private bool			m_firedEventEnd;
	private bool m_displayed;
	private LeaderboardDailyReward m_unclaimedFinalReward;
	private LeaderboardDailyRewardsData m_dailyRewardData;
	public bool HasUnclaimedFinalReward
	{ get { return m_unclaimedFinalReward != null; } }

	public long NextDailyRewardsTimestamp
	{ get { return m_dailyRewardData != null ? m_dailyRewardData.NextRewardTimeStamp : 0; } }
	public List<LeaderboardDailyReward> TodaysDailyRewards
	{ get { return m_dailyRewardData != null ? m_dailyRewardData.TodaysDailyRewards : null; } }
	public List<LeaderboardDailyReward> UnclaimedDailyRewards
	{ get { return m_dailyRewardData != null ? m_dailyRewardData.UnclaimedDailyRewards : null; } }
	public List<LeaderboardDailyReward> FinalRewards
	{ get { return m_dailyRewardData != null ? m_dailyRewardData.FinalRewards : null; } }
	public LeaderboardDailyReward UnclaimedFinalReward
	{ get { return m_unclaimedFinalReward; } }

	public int ID
	{ get { return m_iD; } }

	public string EventName
	{ get { return m_eventName; } }

	public List<LeaderboardTier> Tiers
	{ get { return m_tiers; } }

	public List<LeaderboardEntry> LeaderboardEntries
	{ get { return m_leaderboardEntries; } }

	public long EventEndTimestamp
	{ get { return m_eventEndTimestamp; } }

	public long EventDuration
	{ get { return m_eventLength; } }

	public bool Displayed
	{ get { return m_displayed; } }

	public bool FiredEventEnd
	{ 
		get 
		{ 
			return m_firedEventEnd; 
		} 

		set 
		{
			m_firedEventEnd = value;
		} 
	}

	public void ParseEventData(EventData eventData)
	{
		m_iD = (int)eventData.id;
		m_eventEndTimestamp = eventData.ets;
		m_eventLength = eventData.el;
		m_eventName = eventData.n;

		if (eventData.t != null) 
		{
			m_tiers = eventData.t;
		}

		if (eventData.dr != null)
		{
			SetDailyRewardsData(eventData.dr);
		}

		if (eventData.lb != null)
		{
			m_leaderboardEntries = eventData.lb;
			SortAndTrimLeaderboard();
		}
	}

	public void SetDailyRewardsData(LeaderboardDailyRewardsData rewardsData)
	{
		m_dailyRewardData = rewardsData;
		m_unclaimedFinalReward = null;

		// Rejig the unclaimed final reward if necessary
		var pendingRewards = m_dailyRewardData.UnclaimedDailyRewards;
		if (pendingRewards != null && pendingRewards.Count > 0)
		{
			var lastSlot = pendingRewards[pendingRewards.Count - 1];
			if (lastSlot.IsFinalReward)
			{
				for (int i = 0; i < pendingRewards.Count; ++i)
				{
					if (pendingRewards[i].IsFinalReward)
					{
						m_unclaimedFinalReward = pendingRewards[i];
						pendingRewards.RemoveAt(i);
						break;
					}
				}
			}
		}
	}

	public LeaderboardDailyReward GetDailyRewardForTier(int tier)
	{
		var availableRewards = TodaysDailyRewards;
		LeaderboardDailyReward tierReward = null;

		if (availableRewards != null)
		{
			for (int i = 0; i < availableRewards.Count; ++i)
			{
				if (availableRewards[i].Tier == tier)
				{
					return availableRewards[i];
				}
			}
		}

		return tierReward;
	}

	public LeaderboardDailyReward GetFinalRewardForTier(int tier)
	{
		var availableRewards = FinalRewards;
		LeaderboardDailyReward tierReward = null;

		if (availableRewards != null)
		{
			for (int i = 0; i < availableRewards.Count; ++i)
			{
				if (availableRewards[i].Tier == tier)
				{
					return availableRewards[i];
				}
			}
		}

		return tierReward;
	}

    public LeaderboardTier GetTierForRank(int rank)
    {
        if (rank > 0)
        {
            for (int i = 0; i < Tiers.Count; ++i)
            {
                var t = Tiers[i];
                if (rank >= t.MinRank && rank <= t.MaxRank)
                {
                    return t;
                }
            }

			Log.Warning("LTE partition {0} has no tier for rank #{1}. Will use the final prize tier.", ID, rank);

            if (Tiers.Count > 0)
            {
                return Tiers[Tiers.Count - 1];
            }
        }

		return null;
    }

	public LeaderboardTier GetTierForID(int id)
	{
		for (int i = 0; i < Tiers.Count; ++i)
		{
			var t = Tiers[i];
			if (t.Tier == id)
			{
				return t;
			}
		}
		return null;
	}

    public void SortAndTrimLeaderboard()
    {
        if (LeaderboardEntries != null)
        {
            LeaderboardEntries.Sort();
        }
    }

	public void ClearUnclaimedDailyRewards()
	{
		m_dailyRewardData.UnclaimedDailyRewards.Clear();
	}
}
