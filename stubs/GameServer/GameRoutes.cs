// Part of the game server stand-in: the /dkc routes, each answering in the shape the game's parser
// for it reads (numbers it unboxes as long arrive as whole numbers).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace GameServer
{
    public sealed partial class Server
    {
        Reply HandleGame(string route, JsonObject args, long userId)
        {
            var user = (JsonObject)m_keys["user:" + userId];
            switch (route)
            {
                case "/2/user/login":
                    if (args["alias"] != null) user["alias"] = (string)args["alias"];
                    return Ok(new JsonObject { ["user"] = UserObject(user), ["chest"] = ChestTimer(userId, RunningEventId(), 0, false), ["store"] = new JsonObject { ["offers"] = Seed(userId, false) }, ["offers"] = Seed(userId, false) });
                case "/2/user/update":
                    user["state"] = new JsonObject(args.Where(p => p.Key != "dkc-n" && p.Key != "ts" && p.Key != "version").Select(p => KeyValuePair.Create(p.Key, p.Value?.DeepClone())));
                    if (args["alias"] != null) user["alias"] = (string)args["alias"];
                    return Ok(new JsonObject { ["user"] = UserObject(user) });
                case "/user/profile":
                case "/user/profile_loss":
                    user[route == "/user/profile" ? "profile" : "profile_loss"] = (string)args["profile"];
                    return Ok(new JsonObject());
                case "/event":
                case "/2/event":
                {
                    var ids = args["event_ids"] is JsonArray list ? list.Select(n => (long)n).ToList() : new List<long> { (long)args["event_id"] };
                    var events = new JsonArray();
                    foreach (long eventId in ids)
                    {
                        var ranked = Ranked(eventId);
                        var data = new JsonObject { ["id"] = eventId, ["lb"] = new JsonArray(ranked.Take(50).Select(e => (JsonNode)e.DeepClone()).ToArray()), ["us"] = ranked.FirstOrDefault(e => (long)e["id"] == userId)?.DeepClone() ?? Entry(eventId, user, 0), ["t"] = Tiers(eventId) };
                        JsonNode held;
                        if (m_keys.TryGetValue("event:" + eventId, out held))
                        {
                            data["ets"] = (long)held["end"];
                            data["el"] = (long)held["end"] - (long)held["start"];
                            data["n"] = (string)held["name"];
                            data["dr"] = DailyRewards(eventId, userId, held);
                        }
                        events.Add(data);
                    }
                    return Ok(new JsonObject { ["event_data"] = events, ["energy"] = Energy(userId, 0) });
                }
                case "/2/event/matchmake":
                case "/4/event/matchmake":
                    return Ok(new JsonObject { ["event_data"] = new JsonObject { ["id"] = (long)args["event_id"], ["m"] = Matches((long)args["event_id"], userId, args["attack_power"] == null ? 0 : (long)args["attack_power"]) }, ["energy"] = Energy(userId, args["cooldown"] == null ? 0 : (long)args["cooldown"]) });
                case "/event/update_score":
                case "/4/event/update_score":
                {
                    long eventId = (long)args["event_id"];
                    var score = Score(eventId, userId);
                    score["score"] = (long)score["score"] + (long)args["score"];
                    score["monster_id"] = (string)args["monster_id"] ?? "";
                    score["power"] = args["power"] == null ? 0 : (long)args["power"];
                    long defender = (long)args["defender_id"];
                    if (m_keys.ContainsKey("user:" + defender))
                    {
                        var defended = Score(eventId, defender);
                        defended["raided_count"] = (long)defended["raided_count"] + 1;
                        // The defender hears of the raid through a raided message (type 2), scoring
                        // the rooms of the raided location the attacker did not reach.
                        var rooms = (m_keys["user:" + defender]["state"]?["loc"] as JsonArray)?.ElementAtOrDefault((int)(long)args["raid_location"]) as JsonArray;
                        var data = new JsonObject { ["message_type_enum"] = 2L, ["sender_id"] = userId, ["alias"] = (string)user["alias"], ["score"] = Math.Max(0, (rooms?.Count ?? 0) - (long)args["score"]) };
                        foreach (var field in new[] { "attacker_level", "defender_power", "attackers_killed", "defenders_killed", "attackers_total", "defenders_total", "raid_location", "monster_id" }) data[field] = args[field]?.DeepClone();
                        data["attacker_power"] = args["power"]?.DeepClone();
                        JsonNode raided;
                        if (!m_keys.TryGetValue("msgs:" + defender, out raided)) m_keys["msgs:" + defender] = raided = new JsonArray();
                        ((JsonArray)raided).Add(new JsonObject { ["guid"] = "raided-" + defender + "-" + ((JsonArray)raided).Count, ["event_id"] = eventId, ["read"] = false, ["expiry"] = Now + ClaimSeconds, ["data"] = data });
                    }
                    var us = Ranked(eventId).First(e => (long)e["id"] == userId);
                    // The attacker's stars are the rooms reached.
                    return Ok(new JsonObject { ["event_data"] = new JsonObject { ["id"] = eventId, ["us"] = us.DeepClone() }, ["st"] = (long)args["score"] });
                }
                case "/event/set_energy":
                    return Ok(new JsonObject { ["event_data"] = new JsonObject { ["id"] = (long)args["event_id"] }, ["energy"] = Energy(userId, (long)args["cooldown"]) });
                case "/event/reset_energy":
                    m_keys["energy:" + userId] = Now;
                    return Ok(new JsonObject { ["energy"] = new JsonObject { ["ts"] = Now, ["r"] = true } });
                case "/admin/event/set_energy_timer":
                    m_keys["energy:" + (long)args["pcubed_id"]] = Now + (long)args["cooldown"];
                    return Ok(new JsonObject { ["energy"] = new JsonObject { ["ts"] = Now + (long)args["cooldown"], ["r"] = false } });
                case "/event/reset_msgs":
                    m_keys.Remove("msgs:" + userId);
                    return Ok(new JsonObject());
                case "/1/event/get_ranked_reward":
                {
                    long eventId = (long)args["event_id"];
                    var entry = Ranked(eventId).FirstOrDefault(e => (long)e["id"] == userId);
                    return Ok(new JsonObject { ["event_id"] = eventId, ["rank"] = entry == null ? 0 : (long)entry["rank"], ["reward"] = new JsonObject { ["items"] = Rewards(userId, eventId).DeepClone() } });
                }
                case "/chest/open":
                case "/2/chest/open":
                    return Ok(new JsonObject { ["chest"] = ChestTimer(userId, (long)args["event_id"], (long)args["cooldown"], true) });
                case "/admin/chest/set_timer":
                    m_keys["chest:" + (long)args["pcubed_id"] + ":" + (long)args["event_id"]] = Now + (long)args["cooldown"];
                    return Ok(new JsonObject { ["chest"] = ChestTimer((long)args["pcubed_id"], (long)args["event_id"], 0, false) });
                case "/daily/get":
                {
                    // A new calendar may start once the last one's seven days are over.
                    long unlock = Get("daily:" + userId, 0);
                    bool newCalendar = Now >= unlock;
                    if (newCalendar)
                    {
                        unlock = Now + CalendarSeconds;
                        m_keys["daily:" + userId] = unlock;
                    }
                    return Ok(new JsonObject { ["daily"] = new JsonObject { ["ts"] = unlock, ["nc"] = newCalendar } });
                }
                case "/admin/daily/set_timer":
                    m_keys["daily:" + (long)args["pcubed_id"]] = Now + (long)args["cooldown"];
                    return Ok(new JsonObject { ["daily"] = new JsonObject { ["ts"] = Now + (long)args["cooldown"], ["nc"] = false } });
                case "/store/seed":
                    JsonObject offers = Seed(userId, args["reset_seed"] != null && (bool)args["reset_seed"]);
                    return Ok(new JsonObject { ["store"] = new JsonObject { ["offers"] = offers.DeepClone() }, ["offers"] = offers });
                case "/valvania/support/claim":
                {
                    JsonNode message;
                    if (!m_keys.TryGetValue("support:" + userId + ":" + (long)args["message_id"], out message))
                    {
                        return Fail(404, NotFound, "no such support message");
                    }
                    if ((bool)message["claimed"])
                    {
                        return Fail(400, AlreadyClaimed, "support message already claimed");
                    }
                    message["claimed"] = true;
                    return Ok(new JsonObject { ["message_id"] = (long)args["message_id"] });
                }
                case "/valvania/messaging/mark_read":
                {
                    string guid = (string)args["guid"];
                    if (!m_keys.ContainsKey("gift:" + guid))
                    {
                        return Fail(404, NotFound, "no such gift");
                    }
                    if (m_keys.ContainsKey("read:" + userId + ":" + guid))
                    {
                        return Fail(400, AlreadyClaimed, "gift already read");
                    }
                    m_keys["read:" + userId + ":" + guid] = true;
                    return Ok(new JsonObject { ["guid"] = guid });
                }
            }
            return HandleRewardsAndAdmin(route, args, userId);
        }

        Reply HandleRewardsAndAdmin(string route, JsonObject args, long userId)
        {
            long target = args["pcubed_id"] == null ? userId : Convert.ToInt64(args["pcubed_id"].ToString());
            long eventId = args["event_id"] == null ? 0 : Convert.ToInt64(args["event_id"].ToString());
            switch (route)
            {
                case "/event/claim_all_daily_rewards":
                case "/event/claim_daily_rewards":
                case "/event/claim_final_reward":
                {
                    // Pending rewards are handed out once: all of them, or the final one only.
                    var pending = Rewards(target, eventId);
                    bool finalOnly = route == "/event/claim_final_reward";
                    var claimed = new JsonArray(pending.Where(r => !finalOnly || (bool)r["final"]).Select(r => r.DeepClone()).ToArray());
                    m_keys["rewards:" + target + ":" + eventId] = new JsonArray(pending.Where(r => finalOnly && !(bool)r["final"]).Select(r => r.DeepClone()).ToArray());
                    return Ok(new JsonObject { ["rewards"] = claimed });
                }
                case "/admin/event/claim_daily_reward":
                {
                    var reward = new JsonObject { ["day"] = (long)args["day"], ["tier"] = (long)args["tier"], ["chest_id"] = "leaderboard_tier_" + (long)args["tier"], ["rank"] = 0L, ["final"] = false };
                    Rewards(target, eventId).Add(reward);
                    return Ok(new JsonObject { ["rewards"] = new JsonArray(reward.DeepClone()) });
                }
                case "/admin/event/reset_all_daily_rewards":
                case "/admin/event/reset_daily_reward":
                {
                    var pending = Rewards(target, eventId);
                    long day = args["day_number"] == null ? -1 : (long)args["day_number"];
                    var removed = pending.Where(r => day < 0 || (long)r["day"] == day).ToList();
                    foreach (var reward in removed) pending.Remove(reward);
                    return Ok(new JsonObject { ["rewards"] = new JsonArray(removed.Select(r => r.DeepClone()).ToArray()) });
                }
                case "/admin/event/get_users_by_alias":
                {
                    var pattern = new Regex("^" + Regex.Escape((string)args["pattern"]).Replace("\\*", ".*") + "$", RegexOptions.IgnoreCase);
                    var users = m_keys.Where(p => p.Key.StartsWith("user:") && pattern.IsMatch((string)p.Value["alias"]))
                        .Select(p => (JsonNode)new JsonObject { ["user_id"] = p.Value["id"].ToString(), ["alias"] = (string)p.Value["alias"] });
                    return Ok(new JsonObject { ["matched_users"] = new JsonArray(users.ToArray()) });
                }
                case "/admin/event/delete_user":
                    return Deleted(KeysOf((string)args["user_to_delete"]));
                case "/admin/event/delete_user_messages":
                    return Deleted(new[] { "msgs:" + args["user_to_delete"] }.Where(m_keys.ContainsKey).ToList());
                case "/admin/event/delete_everyones_messages":
                    return Deleted(m_keys.Keys.Where(k => k.StartsWith("msgs:")).Where(k => InRange(long.Parse(k.Substring(5)), args)).ToList());
                case "/admin/event/delete_redis_key":
                    return Ok(new JsonObject { ["deleted"] = m_keys.Remove((string)args["key"]) });
                case "/admin/event/get_redis_keys":
                {
                    // Only * works as a wildcard in this stub's pattern, and the pattern must
                    // match the whole key. Redis KEYS also accepts ? for one character, [ ]
                    // character classes and backslash escapes.
                    var pattern = new Regex("^" + Regex.Escape((string)args["pattern"]).Replace("\\*", ".*") + "$");
                    return Ok(new JsonObject { ["keys"] = new JsonArray(m_keys.Keys.Where(k => pattern.IsMatch(k)).OrderBy(k => k).Select(k => (JsonNode)k).ToArray()) });
                }
                case "/admin/event/get_redis_values":
                    return Values(((JsonArray)args["keys"]).Select(k => (string)k), (bool)args["include_null"]);
                case "/admin/event/get_user_info":
                    return Values(KeysOf(args["pcubed_id"].ToString()), (bool)args["include_null"]);
                case "/admin/event/set_user_score":
                    Score(eventId, target)["score"] = (long)args["score"];
                    return UserLeaderboard(target, eventId);
                case "/admin/event/delete_user_score":
                    m_keys.Remove("score:" + eventId + ":" + target);
                    return UserLeaderboard(target, eventId);
                case "/admin/event/set_user_lb_data":
                    foreach (var field in JsonNode.Parse((string)args["data"]).AsObject()) Score(eventId, target)[field.Key] = field.Value?.DeepClone();
                    return UserLeaderboard(target, eventId);
                case "/admin/event/get_user_leaderboard_data":
                    return UserLeaderboard(target, eventId);
                case "/admin/event/set_current_tiers":
                case "/admin/event/set_current_daily_rewards":
                case "/admin/event/set_default_tiers":
                case "/admin/event/set_default_daily_rewards":
                case "/admin/event/set_leaderboard_user_counts":
                    m_keys["lb:" + eventId + ":" + route.Substring("/admin/event/set_".Length)] = JsonNode.Parse((string)args["data"]);
                    return LeaderboardData(eventId);
                case "/admin/event/get_leaderboard_data":
                    return LeaderboardData(eventId);
            }
            return Fail(404, NotFound, "no route /dkc" + route);
        }

        long Get(string key, long fallback)
        {
            JsonNode value;
            return m_keys.TryGetValue(key, out value) ? (long)value : fallback;
        }

        static JsonObject UserObject(JsonObject user)
        {
            return new JsonObject { ["id"] = (long)user["id"], ["alias"] = (string)user["alias"], ["banned"] = user["banned"] != null && (bool)user["banned"] };
        }

        /// <summary>Opens the event chest when its timer has run out, starting it again for cooldown seconds.</summary>
        JsonObject ChestTimer(long userId, long eventId, long cooldown, bool open)
        {
            string key = "chest:" + userId + ":" + eventId;
            long unlock = Get(key, 0);
            bool allowed = open && Now >= unlock;
            if (allowed)
            {
                unlock = Now + cooldown;
                m_keys[key] = unlock;
            }
            return new JsonObject { ["ts"] = unlock, ["o"] = allowed };
        }

        /// <summary>The player's energy timer; a raid with none running starts one for cooldown seconds.</summary>
        JsonObject Energy(long userId, long cooldown)
        {
            long end = Get("energy:" + userId, 0);
            if (cooldown > 0 && Now >= end)
            {
                end = Now + cooldown;
                m_keys["energy:" + userId] = end;
            }
            return new JsonObject { ["ts"] = end, ["r"] = false };
        }

        /// <summary>The event's prize tiers: those an admin set, else 1st, 2nd to 10th, 11th to 100th and the rest.</summary>
        JsonNode Tiers(long eventId)
        {
            JsonNode tiers;
            if (m_keys.TryGetValue("lb:" + eventId + ":current_tiers", out tiers) || m_keys.TryGetValue("lb:" + eventId + ":default_tiers", out tiers))
            {
                return tiers.DeepClone();
            }
            long[][] ranks = { new[] { 1L, 1L }, new[] { 2L, 10L }, new[] { 11L, 100L } };
            var list = new JsonArray(ranks.Select((r, i) => (JsonNode)new JsonObject { ["tier"] = (long)(i + 1), ["min_rank"] = r[0], ["max_rank"] = r[1] }).ToArray());
            list.Add(new JsonObject { ["tier"] = 4L, ["min_rank"] = 101L });
            return list;
        }

        /// <summary>The tier the rank falls in among the event's prize tiers; 0 when unranked.</summary>
        long TierForRank(long eventId, long rank)
        {
            foreach (var tier in ((JsonArray)Tiers(eventId)).Where(t => rank > 0 && rank >= (long)t["min_rank"] && (t["max_rank"] == null || rank <= (long)t["max_rank"])))
            {
                return (long)tier["tier"];
            }
            return 0;
        }

        /// <summary>The event that started last of those running now; 0 when none runs.</summary>
        long RunningEventId()
        {
            var running = m_keys.Where(p => p.Key.StartsWith("event:") && (long)p.Value["start"] <= Now && Now < (long)p.Value["end"]);
            return running.OrderBy(p => (long)p.Value["start"]).Select(p => (long)p.Value["id"]).DefaultIfEmpty(0).Last();
        }

        /// <summary>
        /// Pays the player a reward for each day of the event passed since the last payout, by the
        /// tier their rank falls in now (none while unranked); the rewards wait until claimed.
        /// </summary>
        JsonObject DailyRewards(long eventId, long userId, JsonNode held)
        {
            long start = (long)held["start"], days = (Math.Min(Now, (long)held["end"]) - start) / 86400;
            var entry = Ranked(eventId).FirstOrDefault(e => (long)e["id"] == userId);
            long rank = entry == null ? 0 : (long)entry["rank"], tier = TierForRank(eventId, rank);
            var pending = Rewards(userId, eventId);
            for (long day = Get("paid:" + eventId + ":" + userId, 0) + 1; day <= days && tier > 0; day++)
            {
                pending.Add(new JsonObject { ["day"] = day, ["chest_id"] = "leaderboard_tier_" + tier, ["tier"] = tier, ["rank"] = rank, ["final"] = false });
            }
            m_keys["paid:" + eventId + ":" + userId] = Math.Max(days, Get("paid:" + eventId + ":" + userId, 0));
            // Each tier's chest, a day's and the final one alike.
            var chests = ((JsonArray)Tiers(eventId)).Select(t => new JsonObject { ["tier"] = (long)t["tier"], ["chest_id"] = "leaderboard_tier_" + (long)t["tier"] });
            return new JsonObject
            {
                ["next_ts"] = start + (days + 1) * 86400, ["unclaimed"] = pending.DeepClone(),
                ["today"] = new JsonArray(chests.Select(c => (JsonNode)c).ToArray()),
                ["final"] = new JsonArray(chests.Select(c => { c["final"] = true; return (JsonNode)c; }).ToArray())
            };
        }

        /// <summary>
        /// The player's rank and score in an event; once it has ended, the reward is the final chest
        /// of the tier the rank falls in.
        /// </summary>
        JsonObject RankedReward(long eventId, long userId)
        {
            var entry = Ranked(eventId).FirstOrDefault(e => (long)e["id"] == userId);
            long rank = entry == null ? 0 : (long)entry["rank"], tier = TierForRank(eventId, rank);
            var items = new JsonArray();
            JsonNode held;
            if (tier > 0 && m_keys.TryGetValue("event:" + eventId, out held) && Now >= (long)held["end"])
            {
                items.Add(new JsonObject { ["chest_id"] = "leaderboard_tier_" + tier, ["tier"] = tier, ["rank"] = rank, ["final"] = true });
            }
            return new JsonObject { ["event_id"] = eventId, ["rank"] = rank, ["score"] = entry == null ? 0L : (long)entry["score"], ["reward"] = new JsonObject { ["items"] = items } };
        }

        JsonObject Seed(long userId, bool reset)
        {
            JsonNode seed;
            if (reset || !m_keys.TryGetValue("seed:" + userId, out seed) || Now >= (long)seed["ts"])
            {
                seed = new JsonObject { ["seed"] = (long)Random.Shared.Next(), ["ts"] = Now + 86400 };
                m_keys["seed:" + userId] = seed;
            }
            return (JsonObject)seed.DeepClone();
        }

        JsonObject Score(long eventId, long userId)
        {
            string key = "score:" + eventId + ":" + userId;
            JsonNode score;
            if (!m_keys.TryGetValue(key, out score))
            {
                score = new JsonObject { ["score"] = 0L, ["raided_count"] = 0L, ["monster_id"] = "", ["power"] = 0L };
                m_keys[key] = score;
            }
            return (JsonObject)score;
        }

        JsonArray Rewards(long userId, long eventId)
        {
            string key = "rewards:" + userId + ":" + eventId;
            JsonNode rewards;
            if (!m_keys.TryGetValue(key, out rewards))
            {
                rewards = new JsonArray();
                m_keys[key] = rewards;
            }
            return (JsonArray)rewards;
        }

        JsonObject Entry(long eventId, JsonObject user, long rank)
        {
            long id = (long)user["id"];
            var score = Score(eventId, id);
            var entry = new JsonObject
            {
                ["id"] = id, ["alias"] = (string)user["alias"], ["score"] = (long)score["score"], ["rank"] = rank,
                ["bot_type"] = "Real", ["monster_id"] = (string)score["monster_id"], ["raided_count"] = (long)score["raided_count"],
                ["sub"] = user["state"]?["sub"] != null && (bool)user["state"]["sub"]
            };
            if (user["state"] != null)
            {
                entry["u"] = user["state"].DeepClone();
            }
            return entry;
        }

        /// <summary>The event's scores, highest first, ranked from 1; equal scores keep the lower id first.</summary>
        List<JsonObject> Ranked(long eventId)
        {
            string prefix = "score:" + eventId + ":";
            var ids = m_keys.Where(p => p.Key.StartsWith(prefix)).Select(p => long.Parse(p.Key.Substring(prefix.Length)))
                .Where(id => m_keys.ContainsKey("user:" + id))
                .OrderByDescending(id => (long)m_keys[prefix + id]["score"]).ThenBy(id => id).ToList();
            return ids.Select((id, i) => Entry(eventId, (JsonObject)m_keys["user:" + id], i + 1)).ToList();
        }

        /// <summary>Up to three opponents, the players whose dungeon has a monster and the bots closest to the attack power.</summary>
        JsonArray Matches(long eventId, long userId, long attackPower)
        {
            var candidates = new List<(long power, JsonObject entry)>();
            foreach (var pair in m_keys.Where(p => p.Key.StartsWith("user:")).ToList())
            {
                var user = (JsonObject)pair.Value;
                if ((long)user["id"] != userId && user["state"]?["mon"] is JsonArray monsters && monsters.Count > 0)
                {
                    long power = user["state"]["def_pow"] == null ? 0 : (long)user["state"]["def_pow"];
                    candidates.Add((power, Entry(eventId, user, 0)));
                }
            }
            foreach (var pair in m_keys.Where(p => p.Key.StartsWith("bot:")))
            {
                var bot = pair.Value;
                candidates.Add(((long)bot["power"], new JsonObject
                {
                    ["id"] = (long)bot["id"], ["alias"] = (string)bot["alias"], ["score"] = 0L, ["bot_type"] = (string)bot["bot_type"],
                    ["monster_id"] = (string)bot["monster_id"], ["raided_count"] = 0L
                }));
            }
            return new JsonArray(candidates.OrderBy(c => Math.Abs(c.power - attackPower)).Take(3).Select(c => (JsonNode)c.entry).ToArray());
        }

        /// <summary>A user's keys: those naming the id, and its sessions and account.</summary>
        List<string> KeysOf(string userId)
        {
            return m_keys.Where(p => (p.Key.Split(':').Contains(userId) && !p.Key.StartsWith("bot:"))
                || (p.Key.StartsWith("session:") && p.Value.ToString() == userId)
                || (p.Key.StartsWith("account:") && p.Value["pcubed_id"].ToString() == userId)).Select(p => p.Key).ToList();
        }

        static bool InRange(long id, JsonObject args)
        {
            long start = (long)args["starting_id"], end = (long)args["ending_id"], step = Math.Max(1, (long)args["incremental"]);
            return id >= start && id <= end && (id - start) % step == 0;
        }

        Reply Deleted(List<string> keys)
        {
            foreach (var key in keys) m_keys.Remove(key);
            return Ok(new JsonObject { ["deleted"] = new JsonArray(keys.Select(k => (JsonNode)k).ToArray()) });
        }

        Reply Values(IEnumerable<string> keys, bool includeNull)
        {
            var result = new JsonObject();
            foreach (var key in keys)
            {
                JsonNode value;
                if (m_keys.TryGetValue(key, out value))
                {
                    // Every found key is reported here with a ttl of -1, the value Redis TTL gives
                    // for a key with no expiry, whatever the key holds.
                    result[key] = new JsonObject { ["value"] = value.ToJsonString(), ["ttl"] = -1 };
                }
                else if (includeNull)
                {
                    result[key] = null;
                }
            }
            return Ok(new JsonObject { ["result"] = result });
        }

        Reply UserLeaderboard(long userId, long eventId)
        {
            var entry = Ranked(eventId).FirstOrDefault(e => (long)e["id"] == userId);
            var boards = new JsonArray();
            if (entry != null)
            {
                boards.Add(new JsonObject { ["day"] = 0L, ["rank"] = (long)entry["rank"], ["tier"] = 0L, ["score"] = (long)entry["score"] });
            }
            var claimed = new JsonArray(Rewards(userId, eventId).Select(r => (JsonNode)r["day"].ToString()).ToArray());
            return Ok(new JsonObject { ["scoreboards"] = boards, ["claimed_rewards"] = claimed, ["user_state"] = entry?.DeepClone() });
        }

        Reply LeaderboardData(long eventId)
        {
            var answer = new JsonObject();
            foreach (var section in new[] { "current_tiers", "current_daily_rewards", "default_tiers", "default_daily_rewards", "leaderboard_user_counts" })
            {
                JsonNode value;
                if (m_keys.TryGetValue("lb:" + eventId + ":" + section, out value))
                {
                    answer[section == "leaderboard_user_counts" ? "scoreboard_user_counts" : section] = value.DeepClone();
                }
            }
            answer["scoreboard"] = new JsonArray(Ranked(eventId).Select(e => (JsonNode)e).ToArray());
            return Ok(answer);
        }
    }
}
