using System;
using System.Collections.Generic;

namespace AppServer
{
    /// <summary>
    /// Represents an entry in the leaderboard.
    /// [{"id": 4, "alias": "Super Monster Maker", "score": 10000000, "raided_count": 2, "rank": 1,"monster_id":"doof","bot_type":"NONE"]
    /// </summary>
    public class LeaderboardEntry : IComparable<LeaderboardEntry>
    {
        public long id;
        public string alias;
        public long score;
        public int rank;
        public int partition;
        public BotType bot_type;
        public string monster_id;
        public int power_level;
        public int raided_count;
        public UserState u;

        /// <summary>
        /// IsLocalScore, EventID and Tier are never read by Parse. EventID is filled in by
        /// EventData.Parse.
        /// </summary>
        public bool IsLocalScore;
        public long EventID;
        public int Tier;

        /// <summary>
        /// Whether the player subscribes (the "sub" flag their /user/update sent); false when the
        /// entry does not say.
        /// </summary>
        public bool IsSubscriber;

        /// <summary>
        /// This constructor is used to simulate event leaderboard entry result.
        /// </summary>
        public LeaderboardEntry()
        {
        }

        /// <summary>
        /// This constructor is used to simulate leaderboard entry result.
        /// </summary>
        public LeaderboardEntry(long userID, long score = 0, string alias = "", int rank = 0, int partition = 1)
        {
            this.id = userID;
            this.alias = alias;
            this.score = score;
            this.rank = rank;
            this.partition = partition;

            // These fields are set explicitly even though they already hold these defaults.
            this.u = null;

            Tier = 0;
            IsLocalScore = false;
            EventID = 0;
        }

        /// <summary>
        /// id, alias, score, bot_type, monster_id and raided_count are required, and a missing key
        /// throws. rank and sub are optional; rank stays 0. power_level is never read.
        /// </summary>
        public static LeaderboardEntry Parse(IDictionary<string, object> data)
        {
            LeaderboardEntry entry = new LeaderboardEntry();
            entry.id = Convert.ToInt64(data["id"]);
            entry.alias = (string)data["alias"];
            entry.score = Convert.ToInt64(data["score"]);
            if (data.ContainsKey("rank"))
            {
                entry.rank = Convert.ToInt32(data["rank"]);
            }
            if (data.ContainsKey("partition"))
            {
                entry.partition = Convert.ToInt32(data["partition"]);
            }
            else
            {
                // partition is default to 1
                entry.partition = 1;
            }
            string bottype = (string)data["bot_type"];
            // Enum.Parse matches the member name case-sensitively and throws on a name BotType
            // lacks.
            entry.bot_type = (BotType)(Enum.Parse(typeof(BotType), bottype));
            entry.monster_id = (string)data["monster_id"];
            entry.raided_count = Convert.ToInt32(data["raided_count"]);
            if (data.ContainsKey("sub"))
            {
                entry.IsSubscriber = Convert.ToBoolean(data["sub"]);
            }
          
            object u;
            // A "u" key that is present but null is treated the same as an absent one, leaving u
            // null.
            if (data.TryGetValue("u", out u) && u != null)
            {
                IDictionary<string, object> u_data = u as IDictionary<string, object>;
                entry.u = UserState.Parse(u_data);
            }

            return entry;
        }

        /// <summary>
        /// Copies only the ranking fields. id, alias, bot_type, monster_id and u are kept as they
        /// are.
        /// </summary>
        public void UpdateRankAndScore(LeaderboardEntry other)
        {
            this.rank = other.rank;
            this.score = other.score;
            this.partition = other.partition;

            this.Tier = other.Tier;
            this.EventID = other.EventID;
        }

        public void ClearScore()
        {
            score = 0;
            // -1 sets rank apart from the 0 that the constructors and Parse leave when no rank is
            // given.
            rank = -1;
            Tier = 0;
        }

        public override string ToString()
        {
            return string.Format("{0} ({1}), {2}, bot_type: {3}, monster_id: {4}", id, alias, score, bot_type, monster_id);
        }

        /// <summary>
        /// Sorts by score descending, then by rank ascending. For example, 500 comes before 300,
        /// and at equal scores rank 2 comes before rank 5.
        /// </summary>
        public int CompareTo(LeaderboardEntry other)
        {
            int diff = other.score.CompareTo(score);
            if (diff == 0)
            {
                diff = rank.CompareTo(other.rank);
            }
            return diff;
        }
    }
}
