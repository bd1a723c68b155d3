// Part of the PCubed backend client stand-in: the limited-time events the server stand-in runs, and
// the rewards a ranking in one earns.
using System;
using System.Collections.Generic;

namespace MelriLor.PCubed.Services
{
    public class LimitedTimeEventService
    {
        private readonly UserService m_userService;

        internal LimitedTimeEventService(UserService userService)
        {
            m_userService = userService;
        }

        /// <summary>
        /// The events of the last successful request, by id: those running and those ended lately,
        /// whose results can still be claimed.
        /// </summary>
        public Dictionary<int, LimitedTimeEvent> CurrentEvents { get; } = new Dictionary<int, LimitedTimeEvent>();

        public AsyncPCubedOperation<Dictionary<int, LimitedTimeEvent>> RequestCurrentEvents()
        {
            Error error;
            var answer = Backend.Post("events/current", null, m_userService.SessionId, out error);
            if (answer != null)
            {
                CurrentEvents.Clear();
                foreach (IDictionary<string, object> entry in (List<object>)answer["events"])
                {
                    var limitedTimeEvent = new LimitedTimeEvent { ID = Convert.ToInt64(entry["id"]) };
                    CurrentEvents[(int)limitedTimeEvent.ID] = limitedTimeEvent;
                }
            }
            return new AsyncPCubedOperation<Dictionary<int, LimitedTimeEvent>>(CurrentEvents, error, answer);
        }

        /// <summary>
        /// The player's rank and score in the event and the reward they earn; the callback hears of
        /// a result the backend gave.
        /// </summary>
        public AsyncPCubedOperation<RankedRewardResult> GetRankedRewardData(LimitedTimeEvent limitedTimeEvent, Action<RankedRewardResult> callback)
        {
            Error error;
            var answer = Backend.Post("events/ranked_reward", new Dictionary<string, object> { { "event_id", limitedTimeEvent.ID } }, m_userService.SessionId, out error);
            RankedRewardResult result = null;
            if (answer != null)
            {
                result = RankedRewardResult.CreateFromDataTree(answer, limitedTimeEvent);
                if (callback != null)
                {
                    callback(result);
                }
            }
            return new AsyncPCubedOperation<RankedRewardResult>(result, error, answer);
        }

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
