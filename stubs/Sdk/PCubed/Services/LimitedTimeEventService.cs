// Part of the PCubed backend client stand-in: limited-time events and the rewards a ranking in one
// earns.
using System;
using System.Collections.Generic;

namespace MelriLor.PCubed.Services
{
    public class LimitedTimeEventService
    {
        /// <summary>
        /// The reward for a player's rank and score in an event, in its leaderboard partition when the
        /// answer names one: {"event_id", "rank", "score", "partition", "reward": {"items": [{...}]}}.
        /// </summary>
        public class RankedRewardResult
        {
            public long EventID;
            public long Rank;
            public long Score;
            public long? Partition;
            public RankedReward Reward;

            public static RankedRewardResult CreateFromDataTree(IDictionary<string, object> dataTree, LimitedTimeEvent limitedTimeEvent)
            {
                var result = new RankedRewardResult();
                dataTree.TryGetTypedValue("event_id", limitedTimeEvent == null ? 0L : limitedTimeEvent.ID, out result.EventID);
                dataTree.TryGetTypedValue("rank", 0L, out result.Rank);
                dataTree.TryGetTypedValue("score", 0L, out result.Score);
                long partition;
                if (dataTree.TryGetTypedValue("partition", out partition))
                {
                    result.Partition = partition;
                }
                IDictionary<string, object> reward;
                if (dataTree.TryGetTypedValue("reward", out reward))
                {
                    result.Reward = new RankedReward();
                    List<object> items;
                    if (reward.TryGetTypedValue("items", out items))
                    {
                        foreach (var item in items)
                        {
                            result.Reward.Items.Add(new RewardItem { Data = item as IDictionary<string, object> });
                        }
                    }
                }
                return result;
            }
        }

        public class RankedReward
        {
            public List<RewardItem> Items = new List<RewardItem>();
        }

        public class RewardItem
        {
            public IDictionary<string, object> Data;
        }
    }
}
