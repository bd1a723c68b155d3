/*
 * Builds an event from a decoded dictionary with string keys and object values, as handed over by
 * EventService's result parsers. Only id is required, and every other key is optional and leaves
 * its field null or 0 when absent. The lb and m lists and the single us entry are parsed by
 * LeaderboardEntry.Parse. Each of those entries is stamped with this event's id, so it can be
 * traced back to the event without its parent.
 */
using System;
using System.Collections.Generic;

namespace AppServer
{
    /// <summary>
    /// Represents a scoring event.
    /// </summary>
    public class EventData
    {
        public long id;
        public List<LeaderboardEntry> lb;
        public List<LeaderboardEntry> m;
        public LeaderboardEntry us;
        public long ets;
        public long el;
        public string n;
        public List<LeaderboardTier> t;
        public LeaderboardDailyRewardsData dr;

        public static EventData Parse(IDictionary<string, object> data)
        {
            EventData result = new EventData();
            // The (long) cast unboxes, so the value must already be a boxed long: a boxed int or
            // double throws InvalidCastException instead of converting, unlike the Convert.ToInt64
            // calls below.
            result.id = (long)data["id"];

            object value;
            if (data.TryGetValue("lb", out value))
            {
                // lb must hold a List<object> whose items are dictionaries; details.Count is read
                // right away, so the value has to be a list.
                List<object> details = value as List<object>;

                result.lb = new List<LeaderboardEntry>(details.Count);
                for (int i = 0; i < details.Count; ++i)
                {
                    IDictionary<string, object> lb_entry = details[i] as IDictionary<string, object>;
                    LeaderboardEntry entry = LeaderboardEntry.Parse(lb_entry);
                    // The entry gets the parent's id here, which is why id has to be parsed before
                    // any list.
                    entry.EventID = result.id;
                    result.lb.Add(entry);
                }
            }

            if (data.TryGetValue("m", out value))
            {
                // m follows the same shape and rules as lb; ParseMatchmakeResult takes its first
                // three entries as opponents.
                List<object> details = value as List<object>;

                result.m = new List<LeaderboardEntry>(details.Count);
                for (int i = 0; i < details.Count; ++i)
                {
                    IDictionary<string, object> m_entry = details[i] as IDictionary<string, object>;
                    LeaderboardEntry entry = LeaderboardEntry.Parse(m_entry);
                    entry.EventID = result.id;
                    result.m.Add(entry);
                }
            }        

            if (data.TryGetValue("us", out value))
            {
                IDictionary<string, object> us_data = value as IDictionary<string, object>;
                // Unlike lb and m, a us value that is not a dictionary is skipped rather than
                // dereferenced, so us stays null.
                if (us_data != null)
                {
                    result.us = LeaderboardEntry.Parse(us_data);
                    result.us.EventID = result.id;
                } 
            }

            // The event's end, length, name, tiers and daily rewards: ets, el, n, t and dr.
            if (data.TryGetValue("ets", out value))
            {
                // Convert.ToInt64 accepts any boxed numeric type or numeric string, so ets and el
                // do not depend on how the decoder boxed the number.
                result.ets = Convert.ToInt64(value);
            }
            if (data.TryGetValue("el", out value))
            {
                result.el = Convert.ToInt64(value);
            }
            if (data.TryGetValue("n", out value))
            {
                // A non-string n leaves the name null instead of throwing.
                result.n = value as string;
            }
            // A t that is not a List<object> is ignored, but each tier inside it is cast directly,
            // so a non-dictionary item throws InvalidCastException.
            if (data.TryGetValue("t", out value) && value is List<object> tiers)
            {
                result.t = tiers.ConvertAll(tier => LeaderboardTier.Parse((IDictionary<string, object>)tier));
            }
            if (data.TryGetValue("dr", out value) && value is IDictionary<string, object> rewards)
            {
                result.dr = LeaderboardDailyRewardsData.Parse(rewards);
            }

            return result;
        }
    }
}
