/*
 * Builds a UserState from one decoded server object. Missing "loc", "dloc" and "lvl" leave null, 0
 * and 0. The three lists are always made and stay empty when their key is absent. Numbers go
 * through Convert.ToInt32, so long values from JSON must fit in int range or the conversion
 * throws.
 */
using System;
using System.Collections.Generic;

namespace AppServer
{
    /// <summary>
    /// A player's dungeon as /2/user/update sent it: room levels per location ("loc"), defence
    /// location ("dloc"), level ("lvl"), defending monsters ("mon"), traps ("tra") and relics ("rel").
    /// </summary>
    public class UserState
    {
        public int[][] loc;
        public int dloc;
        public int level;
        public List<Monster> mon;
        public List<Trap> tra;
        public List<Relic> rel;

        public static UserState Parse(IDictionary<string, object> data)
        {
            var state = new UserState();
            object value;
            if (data.TryGetValue("loc", out value) && value is List<object> locations)
            {
                // Each location is one inner array: [[1,2],[3]] gives loc[0] = {1, 2} and loc[1] =
                // {3}. An inner entry that isn't a list throws InvalidCastException.
                state.loc = new int[locations.Count][];
                for (int i = 0; i < locations.Count; ++i)
                {
                    var rooms = (List<object>)locations[i];
                    state.loc[i] = rooms.ConvertAll(Convert.ToInt32).ToArray();
                }
            }
            if (data.TryGetValue("dloc", out value))
            {
                state.dloc = Convert.ToInt32(value);
            }
            if (data.TryGetValue("lvl", out value))
            {
                state.level = Convert.ToInt32(value);
            }
            state.mon = ParseList<Monster>(data, "mon");
            state.tra = ParseList<Trap>(data, "tra");
            state.rel = ParseList<Relic>(data, "rel");
            return state;
        }

        /// <summary>
        /// Copies every field of each entry into a new T through its indexer. An entry that isn't
        /// an object throws InvalidCastException from the foreach cast.
        /// </summary>
        static List<T> ParseList<T>(IDictionary<string, object> data, string key) where T : JsonObjectDict, new()
        {
            var list = new List<T>();
            object value;
            if (data.TryGetValue(key, out value) && value is List<object> entries)
            {
                foreach (IDictionary<string, object> entry in entries)
                {
                    var item = new T();
                    foreach (var field in entry)
                    {
                        item[field.Key] = field.Value;
                    }
                    list.Add(item);
                }
            }
            return list;
        }
    }
}
