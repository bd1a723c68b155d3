/*
 * Wraps event, chest, daily-login, store-seed and leaderboard calls as POST requests to the app
 * server, and turns their replies into small result structs. Most public methods follow one path:
 * build a Request for the current user, set named arguments, wrap it in an AsyncOperation bound to
 * a static parser, pass it to the inherited request manager, and return the operation. The parsers
 * run on the finished Request. A failed request yields a default-valued result, and a successful
 * one copies known keys out of ResponseData, so fields stay at their defaults when optional keys
 * are absent. The /admin methods are a separate tool set for editing timers, rewards, leaderboard
 * data, messages and raw Redis entries.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using AppServer;
using MelriLor.PCubed.Services;

public class EventService : AppServer.OnlineService
{
	/// <summary>
	/// Filled by ParseOpenChestResult from the "chest" object of a response. Both fields stay false
	/// and 0 when the request fails or the keys are missing.
	/// </summary>
	public struct OpenChestResult
	{
		public bool AllowedToOpen;
		public long UnlockTimestamp;
	}

	/// <summary>
	/// Filled by ParseDailyLoginResult from the "daily" object. IsNewCalendar comes from "nc" and
	/// UnlockTimestamp from "ts".
	/// </summary>
	public struct DailyLoginResult
	{
		public bool IsNewCalendar;
		public long UnlockTimestamp;
	}

	/// <summary>
	/// Filled by ParseEnergyResetResult from the "energy" object. Timestamp comes from "ts" and
	/// Reset from "r". ResetEnergy and SetEnergyTimer both return it.
	/// </summary>
	public struct ResetEnergyResult
	{
		public long Timestamp;
		public bool Reset;
	}

	/// <summary>
	/// Filled by ParseResetFomoSeedResult. Both values come from the top-level "offers" object, not
	/// from "store".
	/// </summary>
	public struct ResetFomoSeedResult
	{
		public long Timestamp;
		public long Seed;
	}

	/// <summary>
	/// UserScore is the parsed event's us entry. Stars is 0 unless the response carries a top-level
	/// "st" value.
	/// </summary>
	public struct UpdateScoreResult
	{
		public LeaderboardEntry UserScore;
		public int Stars;
	}

	public struct DailyRewardsDayResult
	{
		public int Day;
		public string ChestID;
		public long Rank;
		public int Tier;
	}

	/// <summary>
	/// Shared by the six claim and reset reward methods. ParseDailyRewardResult always sets
	/// DailyRewards to a list, empty on failure, so callers can iterate without a null check.
	/// </summary>
	public struct ClaimDailyRewardsResult
	{
		public List<LeaderboardDailyReward> DailyRewards;
	}

	/// <summary>
	/// Marked Serializable so the struct can go through serializers that honour the attribute. All
	/// four fields are longs because the parser unboxes each JSON number directly as long.
	/// </summary>
	[Serializable]
	public struct UserLeaderboardData
	{
		public long Day;
		public long Rank;
		public long Tier;
		public long Score;
	}

	/// <summary>
	/// ScoreBoards is never null after parsing. ClaimedRewards stays null unless "claimed_rewards"
	/// is in the response, and UserState stays default unless "user_state" is present.
	/// </summary>
	[Serializable]
	public struct GetUserLeaderboardDataResult
	{
		public List<UserLeaderboardData> ScoreBoards;
		public List<String> ClaimedRewards;
		public LeaderboardEntry UserState;
	}

	/// <summary>
	/// Returned by both GetOpponents and SetEnergy. Matches is the parsed event's m list, and it is
	/// left null when the request fails.
	/// </summary>
	public struct GetOpponentsResult
	{
		public List<LeaderboardEntry> Matches;

		public override string ToString()
		{
			// With three or more matches, only the first three are printed, one per line. For
			// example, five matches print entries 0, 1 and 2.
			if (Matches.Count >= 3)
			{
				return string.Format("{0}\n{1}\n{2}", Matches[0], Matches[1], Matches[2]);
			}
			else
			{
				// With one or two matches, only Matches[0] is printed. This branch needs a
				// non-null list with at least one entry.
				return string.Format("{0}", Matches[0]);
			}
		}
	}

	public struct UserByAlias
	{
		public string ID;
		public string Alias;
	}

	/// <summary>
	/// MatchedUsers is null when the request fails or "matched_users" is absent, so check for null
	/// before enumerating it.
	/// </summary>
	public struct GetUsersByAliasResult
	{
		public List<UserByAlias> MatchedUsers;
	}

	/// <summary>
	/// Returned by DeleteUser, DeleteUserMessages and DeleteEveryonesMessages. Each entry is a
	/// "deleted" list item converted with Convert.ToString.
	/// </summary>
	public struct DeleteUserResult
	{
		public List<String> DeletedKeys;
	}

	public struct GetRedisKeysResult
	{
		public List<String> Keys;
	}

	/// <summary>
	/// Maps each requested key to a display line such as "key -&gt; value (ttl)", or to the literal
	/// string "null" when the server returned null for that key.
	/// </summary>
	public struct GetRedisValuesResult
	{
		public Dictionary<string, string> KeysToValues;
	}

	public struct DeleteRedisKeyResult
	{
		public bool Deleted;
	}

	/// <summary>
	/// Each field holds a JSON string re-serialized from one section of the response. A section the
	/// server did not send stays null.
	/// </summary>
	public struct GetLeaderboardDataResult
	{
		public string CurrentTiers;
		public string CurrentDailyRewards;
		public string DefaultTiers;
		public string DefaultDailyRewards;
		public string Scoreboards;
		public string ScoreboardUserCounts;
	}

	/// <summary>
	/// Keeps no state of its own. The request manager and user service used by every call come from
	/// OnlineService.
	/// </summary>
	public EventService()
		: base()
	{
	}

	/// <summary>
	/// Refreshes one event by posting event_id to "/event". The reply is parsed as a list by
	/// ParseEventResult.
	/// </summary>
	public AsyncOperation<List<EventData>> RefreshEvents(long eventId)
	{
		AsyncOperation<List<EventData>> returnOperation = null;

		Request request = new Request("/event", m_userService.CurrentUser, Request.Type.POST);
		request.SetArgument("event_id", eventId);
		// In every method here the AsyncOperation is built with the request before SendRequest is
		// called, so the operation is tied to the request before it goes out.
		returnOperation = new AsyncOperation<List<EventData>>(m_requestManager, request, ParseEventResult);
		m_requestManager.SendRequest(request);

		return returnOperation;
	}

	/// <summary>
	/// Batch version: posts the whole id list as event_ids to "/2/event" and uses the same list
	/// parser as the single-id overload.
	/// </summary>
	public AsyncOperation<List<EventData>> RefreshEvents(IList<long> eventIds)
	{
		AsyncOperation<List<EventData>> returnOperation = null;

		Request request = new Request("/2/event", m_userService.CurrentUser, Request.Type.POST);
		request.SetArgument("event_ids", eventIds);
		returnOperation = new AsyncOperation<List<EventData>>(m_requestManager, request, ParseEventResult);
		m_requestManager.SendRequest(request);

		return returnOperation;
	}

	/// <summary>
	/// Asks "/4/event/matchmake" for opponents. Cooldown and attack power are sent unchanged, and
	/// the matches come back through the parsed event's m list.
	/// </summary>
	public AsyncOperation<GetOpponentsResult> GetOpponents(long eventId, int cooldownSeconds, int attackPower)
	{
		Request request = new Request("/4/event/matchmake", m_userService.CurrentUser, Request.Type.POST);
		request.SetArgument("event_id", eventId);
		request.SetArgument("cooldown", cooldownSeconds);
		request.SetArgument("attack_power", attackPower);
		AsyncOperation<GetOpponentsResult> returnOperation = new AsyncOperation<GetOpponentsResult>(m_requestManager, request, ParseGetOpponentsResult);
		m_requestManager.SendRequest(request);
		return returnOperation;
	}

	/// <summary>
	/// Posts the cooldown to "/event/set_energy" but parses the reply as a matchmaking result, so
	/// the caller receives the event's m list as Matches.
	/// </summary>
	public AsyncOperation<GetOpponentsResult> SetEnergy(long eventId, int cooldownSeconds)
	{
		Request request = new Request("/event/set_energy", m_userService.CurrentUser, Request.Type.POST);
		request.SetArgument("event_id", eventId);
		request.SetArgument("cooldown", cooldownSeconds);
		AsyncOperation<GetOpponentsResult> returnOperation = new AsyncOperation<GetOpponentsResult>(m_requestManager, request, ParseGetOpponentsResult);
		m_requestManager.SendRequest(request);
		return returnOperation;
	}

	/// <summary>
	/// Reports a finished raid with all twelve values as separately named arguments. The argument
	/// keys differ from the parameter names: powerLevel is sent as "power", defenderPlayerID as
	/// "defender_id" and avatarCharacterID as "monster_id".
	/// </summary>
	public AsyncOperation<UpdateScoreResult> UpdateScore(long eventId, long defenderPlayerID, int score, int attackerLevel, int powerLevel, int defenderPower, int attackersKilled, int defendersKilled, int attackersTotal, int defendersTotal, int raidLocation, string avatarCharacterID)
	{
		Request request = new Request("/4/event/update_score", m_userService.CurrentUser, Request.Type.POST);
		request.SetArgument("event_id", eventId);
		request.SetArgument("defender_id", defenderPlayerID);
		request.SetArgument("score", score);
		request.SetArgument("attacker_level", attackerLevel);
		request.SetArgument("power", powerLevel);
		request.SetArgument("defender_power", defenderPower);
		request.SetArgument("attackers_killed", attackersKilled);
		request.SetArgument("defenders_killed", defendersKilled);
		request.SetArgument("monster_id", avatarCharacterID);
		request.SetArgument("attackers_total", attackersTotal);
		request.SetArgument("defenders_total", defendersTotal);
		request.SetArgument("raid_location", raidLocation);
		AsyncOperation<UpdateScoreResult> returnOperation = new AsyncOperation<UpdateScoreResult>(m_requestManager, request, ParseUpdateScoreResult);

		m_requestManager.SendRequest(request);

		return returnOperation;
	}

	/// <summary>
	/// Unlike the other methods, this one first checks the user service and returns null instead of
	/// an operation when there is no service or the user is not authenticated. Callers must handle
	/// a null return.
	/// </summary>
	public AsyncOperation<LimitedTimeEventService.RankedRewardResult> GetRankedRewardData(int eventID, Action<LimitedTimeEventService.RankedRewardResult> callback = null)
	{
		if (m_userService == null ||
		   !m_userService.IsCurrentUserAuthenticated)
			return null;

		Request request = new Request(
			"/1/event/get_ranked_reward",
			m_userService.CurrentUser,
			Request.Type.POST
			);

		request.SetArgument("event_id", eventID);
		request.SetArgument("pcubed_id", m_userService.CurrentUser.PCubedID);

		// The lambda captures the optional callback, so the parser can call it with the same
		// result it hands back to the operation.
		AsyncOperation<LimitedTimeEventService.RankedRewardResult> returnOperation = new AsyncOperation<LimitedTimeEventService.RankedRewardResult>(
			m_requestManager,
			request,
			r => ParseRankedRewardResult(r, callback)
			);

		m_requestManager.SendRequest(request);

		return returnOperation;
	}

	/// <summary>
	/// Sends no arguments and has no parser. The BasicAsyncOperation only reports whether
	/// "/event/reset_msgs" succeeded.
	/// </summary>
	public BasicAsyncOperation ResetRaidedMessages()
	{
		Request request = new Request("/event/reset_msgs", m_userService.CurrentUser, Request.Type.POST);

		BasicAsyncOperation returnOperation = new BasicAsyncOperation(m_requestManager, request);

		m_requestManager.SendRequest(request);

		return returnOperation;
	}

	/// <summary>
	/// Opens the event chest with the given cooldown. The reply's "chest" object gives the unlock
	/// timestamp and the open flag. SetChestTimer parses its reply the same way.
	/// </summary>
	public AsyncOperation<OpenChestResult> OpenChest(long eventId, int cooldownSeconds)
	{
		Request request = new Request("/2/chest/open", m_userService.CurrentUser, Request.Type.POST);
		request.SetArgument("event_id", eventId);
		request.SetArgument("cooldown", cooldownSeconds);
		AsyncOperation<OpenChestResult> returnOperation = new AsyncOperation<OpenChestResult>(m_requestManager, request, ParseOpenChestResult);
		m_requestManager.SendRequest(request);
		return returnOperation;
	}
	
	/// <summary>
	/// Posts with no arguments. The energy timestamp and reset flag come from the reply's "energy"
	/// object.
	/// </summary>
	public AsyncOperation<ResetEnergyResult> ResetEnergy()
	{
		Request request = new Request("/event/reset_energy", m_userService.CurrentUser, Request.Type.POST);
		AsyncOperation<ResetEnergyResult> returnOperation = new AsyncOperation<ResetEnergyResult>(m_requestManager, request, ParseEnergyResetResult);
		m_requestManager.SendRequest(request);
		return returnOperation;
	}

    /// <summary>
    /// Sends reset_seed = true to "/store/seed". The new timestamp and seed are read from the
    /// reply's "offers" object, and only when "store" is also present.
    /// </summary>
    public AsyncOperation<ResetFomoSeedResult> ResetFomoSeed()
    {
        Request request = new Request("/store/seed", m_userService.CurrentUser, Request.Type.POST);
        request.SetArgument("reset_seed", true);
        AsyncOperation<ResetFomoSeedResult> returnOperation = new AsyncOperation<ResetFomoSeedResult>(m_requestManager, request, ParseResetFomoSeedResult);
        m_requestManager.SendRequest(request);
        return returnOperation;
    }

    /// <summary>
    /// Fetches daily-login state with no arguments. SetDailyLoginTimer parses its reply the same
    /// way.
    /// </summary>
    public AsyncOperation<DailyLoginResult> GetDailyLoginData()
    {
        Request request = new Request("/daily/get", m_userService.CurrentUser, Request.Type.POST);
        AsyncOperation<DailyLoginResult> returnOperation = new AsyncOperation<DailyLoginResult>(m_requestManager, request, ParseDailyLoginResult);
        m_requestManager.SendRequest(request);
        return returnOperation;
    }

    /// <summary>
    /// This method, ClaimFinalReward, GetUnclaimedDailyRewards and the admin reward methods all
    /// send event_id plus the current user's PCubedID. They all read the "rewards" list through
    /// ParseDailyRewardResult.
    /// </summary>
    public AsyncOperation<ClaimDailyRewardsResult> ClaimDailyRewards(long eventID)
	{
		Request request = new Request("/event/claim_all_daily_rewards", m_userService.CurrentUser, Request.Type.POST);
		request.SetArgument("event_id", eventID);
		request.SetArgument("pcubed_id", m_userService.CurrentUser.PCubedID);
		AsyncOperation<ClaimDailyRewardsResult> returnOperation = new AsyncOperation<ClaimDailyRewardsResult>(m_requestManager, request, ParseDailyRewardResult);
		m_requestManager.SendRequest(request);
		return returnOperation;
	}

	/// <summary>
	/// Same arguments and parser as ClaimDailyRewards. Only the endpoint path differs.
	/// </summary>
	public AsyncOperation<ClaimDailyRewardsResult> ClaimFinalReward(long eventID)
	{
		Request request = new Request("/event/claim_final_reward", m_userService.CurrentUser, Request.Type.POST);
		request.SetArgument("event_id", eventID);
		request.SetArgument("pcubed_id", m_userService.CurrentUser.PCubedID);
		AsyncOperation<ClaimDailyRewardsResult> returnOperation = new AsyncOperation<ClaimDailyRewardsResult>(m_requestManager, request, ParseDailyRewardResult);
		m_requestManager.SendRequest(request);
		return returnOperation;
	}

	/// <summary>
	/// Despite its name, this posts to "/event/claim_daily_rewards". Whatever "rewards" list comes
	/// back is returned as the result.
	/// </summary>
	public AsyncOperation<ClaimDailyRewardsResult> GetUnclaimedDailyRewards(long eventID)
	{
		Request request = new Request("/event/claim_daily_rewards", m_userService.CurrentUser, Request.Type.POST);
		request.SetArgument("event_id", eventID);
		request.SetArgument("pcubed_id", m_userService.CurrentUser.PCubedID);
		AsyncOperation<ClaimDailyRewardsResult> returnOperation = new AsyncOperation<ClaimDailyRewardsResult>(m_requestManager, request, ParseDailyRewardResult);
		m_requestManager.SendRequest(request);
		return returnOperation;
	}

	/// <summary>
	/// Admin claim for one specific day and tier. The isTestClaim flag is forwarded as
	/// is_test_claim.
	/// </summary>
	public AsyncOperation<ClaimDailyRewardsResult> ClaimDailyReward(long eventID, int day, int tier, bool isTestClaim)
	{
		Request request = new Request("/admin/event/claim_daily_reward", m_userService.CurrentUser, Request.Type.POST);
		request.SetArgument("event_id", eventID);
		request.SetArgument("pcubed_id", m_userService.CurrentUser.PCubedID);
		request.SetArgument("day", day);
		request.SetArgument("tier", tier);
		request.SetArgument("is_test_claim", isTestClaim);
		AsyncOperation<ClaimDailyRewardsResult> returnOperation = new AsyncOperation<ClaimDailyRewardsResult>(m_requestManager, request, ParseDailyRewardResult);
		m_requestManager.SendRequest(request);
		return returnOperation;
	}

	/// <summary>
	/// Admin lookup of users by alias pattern. Unlike most methods, eventID is a string here, and
	/// the current user's PCubedID is sent along with it.
	/// </summary>
	public AsyncOperation<GetUsersByAliasResult> GetUsersByAlias(string eventID, string pattern)
	{
		Request request = new Request("/admin/event/get_users_by_alias", m_userService.CurrentUser, Request.Type.POST);
		request.SetArgument("pcubed_id", m_userService.CurrentUser.PCubedID);
		request.SetArgument("event_id", eventID);
		request.SetArgument("pattern", pattern);
		AsyncOperation<GetUsersByAliasResult> returnOperation = new AsyncOperation<GetUsersByAliasResult>(m_requestManager, request, ParseGetUsersByAliasResult);
		m_requestManager.SendRequest(request);
		return returnOperation;
	}

	/// <summary>
	/// Admin removal of the current user's score for one day. The reply is the user's full
	/// leaderboard state: scoreboards, claimed rewards and user state.
	/// </summary>
	public AsyncOperation<GetUserLeaderboardDataResult> DeleteUserLeaderboardScore(string eventID, int day)
	{
		Request request = new Request("/admin/event/delete_user_score", m_userService.CurrentUser, Request.Type.POST);
		request.SetArgument("pcubed_id", m_userService.CurrentUser.PCubedID);
		request.SetArgument("event_id", eventID);
		request.SetArgument("day", day);
		AsyncOperation<GetUserLeaderboardDataResult> returnOperation = new AsyncOperation<GetUserLeaderboardDataResult>(m_requestManager, request, ParseGetUserLeaderboardDataResult);
		m_requestManager.SendRequest(request);
		return returnOperation;
	}

	/// <summary>
	/// Admin overwrite of the current user's score for one day. It returns the same full
	/// leaderboard state as DeleteUserLeaderboardScore.
	/// </summary>
	public AsyncOperation<GetUserLeaderboardDataResult> SetUserLeaderboardScore(string eventID, int day, int score)
	{
		Request request = new Request("/admin/event/set_user_score", m_userService.CurrentUser, Request.Type.POST);
		request.SetArgument("pcubed_id", m_userService.CurrentUser.PCubedID);
		request.SetArgument("event_id", eventID);
		request.SetArgument("day", day);
		request.SetArgument("score", score);
		AsyncOperation<GetUserLeaderboardDataResult> returnOperation = new AsyncOperation<GetUserLeaderboardDataResult>(m_requestManager, request, ParseGetUserLeaderboardDataResult);
		m_requestManager.SendRequest(request);
		return returnOperation;
	}

	/// <summary>
	/// Unlike its neighbours, this sends the pcubedID argument as the target user instead of the
	/// caller's own id. The json string is forwarded unchanged as "data".
	/// </summary>
	public AsyncOperation<GetUserLeaderboardDataResult> SetUserLeaderboardData(string eventID, string pcubedID, string json)
	{
		Request request = new Request("/admin/event/set_user_lb_data", m_userService.CurrentUser, Request.Type.POST);
		request.SetArgument("pcubed_id", pcubedID);
		request.SetArgument("event_id", eventID);
		request.SetArgument("data", json);
		AsyncOperation<GetUserLeaderboardDataResult> returnOperation = new AsyncOperation<GetUserLeaderboardDataResult>(m_requestManager, request, ParseGetUserLeaderboardDataResult);
		m_requestManager.SendRequest(request);
		return returnOperation;
	}

	/// <summary>
	/// Admin override of the current user's energy cooldown. The reply is read like ResetEnergy's,
	/// from the "energy" object.
	/// </summary>
	public AsyncOperation<ResetEnergyResult> SetEnergyTimer(int cooldownSeconds)
	{
		Request request = new Request("/admin/event/set_energy_timer", m_userService.CurrentUser, Request.Type.POST);
		request.SetArgument("pcubed_id", m_userService.CurrentUser.PCubedID);
		request.SetArgument("cooldown", cooldownSeconds);
		AsyncOperation<ResetEnergyResult> returnOperation = new AsyncOperation<ResetEnergyResult>(m_requestManager, request, ParseEnergyResetResult);
		m_requestManager.SendRequest(request);
		return returnOperation;
	}

	/// <summary>
	/// Admin override of the chest cooldown for one event. The reply is read like OpenChest's, from
	/// the "chest" object.
	/// </summary>
	public AsyncOperation<OpenChestResult> SetChestTimer(long eventId, int cooldownSeconds)
	{
		Request request = new Request("/admin/chest/set_timer", m_userService.CurrentUser, Request.Type.POST);
		request.SetArgument("pcubed_id", m_userService.CurrentUser.PCubedID);
		request.SetArgument("event_id", eventId);
		request.SetArgument("cooldown", cooldownSeconds);
		AsyncOperation<OpenChestResult> returnOperation = new AsyncOperation<OpenChestResult>(m_requestManager, request, ParseOpenChestResult);
		m_requestManager.SendRequest(request);
		return returnOperation;
	}

	/// <summary>
	/// Admin override of the daily-login cooldown. The reply is read like GetDailyLoginData's, from
	/// the "daily" object.
	/// </summary>
	public AsyncOperation<DailyLoginResult> SetDailyLoginTimer(int cooldownSeconds)
	{
		Request request = new Request("/admin/daily/set_timer", m_userService.CurrentUser, Request.Type.POST);
		request.SetArgument("pcubed_id", m_userService.CurrentUser.PCubedID);
		request.SetArgument("cooldown", cooldownSeconds);
		AsyncOperation<DailyLoginResult> returnOperation = new AsyncOperation<DailyLoginResult>(m_requestManager, request, ParseDailyLoginResult);
		m_requestManager.SendRequest(request);
		return returnOperation;
	}

	/// <summary>
	/// Sends the target id as user_to_delete. The reply's "deleted" list reports which keys were
	/// removed.
	/// </summary>
	public AsyncOperation<DeleteUserResult> DeleteUser(string id)
	{
		Request request = new Request("/admin/event/delete_user", m_userService.CurrentUser, Request.Type.POST);
		request.SetArgument("user_to_delete", id);
		AsyncOperation<DeleteUserResult> returnOperation = new AsyncOperation<DeleteUserResult>(m_requestManager, request, ParseDeleteUserResult);
		m_requestManager.SendRequest(request);
		return returnOperation;
	}

	/// <summary>
	/// Deletes one user's messages, optionally only the never-expiring ones. The flag is sent under
	/// the key written here, so any rename must match the server.
	/// </summary>
	public AsyncOperation<DeleteUserResult> DeleteUserMessages(string id, bool onlyDeleteNeverExpiring)
	{
		Request request = new Request("/admin/event/delete_user_messages", m_userService.CurrentUser, Request.Type.POST);
		request.SetArgument("user_to_delete", id);
		request.SetArgument("only_unlimted", onlyDeleteNeverExpiring);
		AsyncOperation<DeleteUserResult> returnOperation = new AsyncOperation<DeleteUserResult>(m_requestManager, request, ParseDeleteUserResult);
		m_requestManager.SendRequest(request);
		return returnOperation;
	}

	/// <summary>
	/// Bulk message deletion over a range of user ids from startingID to endingID, with the
	/// incremental value forwarded unchanged. The reply is the same "deleted" key list as
	/// DeleteUser.
	/// </summary>
	public AsyncOperation<DeleteUserResult> DeleteEveryonesMessages(bool onlyDeleteNeverExpiring, long incremental, long startingID, long endingID)
	{
		Request request = new Request("/admin/event/delete_everyones_messages", m_userService.CurrentUser, Request.Type.POST);
		request.SetArgument("only_unlimited", onlyDeleteNeverExpiring);
		request.SetArgument("incremental", incremental);
		request.SetArgument("starting_id", startingID);
		request.SetArgument("ending_id", endingID);
		AsyncOperation<DeleteUserResult> returnOperation = new AsyncOperation<DeleteUserResult>(m_requestManager, request, ParseDeleteUserResult);
		m_requestManager.SendRequest(request);
		return returnOperation;
	}

	/// <summary>
	/// Admin reset of every daily reward for the current user in one event. The resulting reward
	/// list comes back through ParseDailyRewardResult.
	/// </summary>
	public AsyncOperation<ClaimDailyRewardsResult> ResetAllDailyRewards(long eventID)
	{
		Request request = new Request("/admin/event/reset_all_daily_rewards", m_userService.CurrentUser, Request.Type.POST);
		request.SetArgument("event_id", eventID);
		request.SetArgument("pcubed_id", m_userService.CurrentUser.PCubedID);
		AsyncOperation<ClaimDailyRewardsResult> returnOperation = new AsyncOperation<ClaimDailyRewardsResult>(m_requestManager, request, ParseDailyRewardResult);
		m_requestManager.SendRequest(request);
		return returnOperation;
	}

	/// <summary>
	/// Resets one day's reward. The day is sent as "day_number", not "day" as in ClaimDailyReward.
	/// </summary>
	public AsyncOperation<ClaimDailyRewardsResult> ResetDailyReward(long eventID, int day)
	{
		Request request = new Request("/admin/event/reset_daily_reward", m_userService.CurrentUser, Request.Type.POST);
		request.SetArgument("event_id", eventID);
		request.SetArgument("pcubed_id", m_userService.CurrentUser.PCubedID);
		request.SetArgument("day_number", day);
		AsyncOperation<ClaimDailyRewardsResult> returnOperation = new AsyncOperation<ClaimDailyRewardsResult>(m_requestManager, request, ParseDailyRewardResult);
		m_requestManager.SendRequest(request);
		return returnOperation;
	}

	/// <summary>
	/// Deletes one raw Redis key. The result's Deleted flag is the server's boolean "deleted"
	/// value.
	/// </summary>
	public AsyncOperation<DeleteRedisKeyResult> DeleteRedisKey(string key)
	{
		Request request = new Request("/admin/event/delete_redis_key", m_userService.CurrentUser, Request.Type.POST);
		request.SetArgument("key", key);
		AsyncOperation<DeleteRedisKeyResult> returnOperation = new AsyncOperation<DeleteRedisKeyResult>(m_requestManager, request, ParseDeleteRedisKeyResult);
		m_requestManager.SendRequest(request);
		return returnOperation;
	}

	/// <summary>
	/// Lists raw Redis keys matching the pattern. Each returned key is converted to a string.
	/// </summary>
	public AsyncOperation<GetRedisKeysResult> GetRedisKeys(string pattern)
	{
		Request request = new Request("/admin/event/get_redis_keys", m_userService.CurrentUser, Request.Type.POST);
		request.SetArgument("pattern", pattern);
		AsyncOperation<GetRedisKeysResult> returnOperation = new AsyncOperation<GetRedisKeysResult>(m_requestManager, request, ParseGetRedisKeysResult);
		m_requestManager.SendRequest(request);
		return returnOperation;
	}

	/// <summary>
	/// Reads several raw Redis entries at once. The include_null flag is forwarded, and any null
	/// entries in the reply become the string "null".
	/// </summary>
	public AsyncOperation<GetRedisValuesResult> GetRedisValues(string[] keys, bool includeNull)
	{
		Request request = new Request("/admin/event/get_redis_values", m_userService.CurrentUser, Request.Type.POST);
		request.SetArgument("keys", keys);
		request.SetArgument("include_null", includeNull);
		AsyncOperation<GetRedisValuesResult> returnOperation = new AsyncOperation<GetRedisValuesResult>(m_requestManager, request, ParseGetRedisValuesResult);
		m_requestManager.SendRequest(request);
		return returnOperation;
	}

	/// <summary>
	/// Returns a user's stored entries in the same display-line format as GetRedisValues, keyed by
	/// the given id.
	/// </summary>
	public AsyncOperation<GetRedisValuesResult> GetUserInfo(string id, bool includeNull)
	{
		Request request = new Request("/admin/event/get_user_info", m_userService.CurrentUser, Request.Type.POST);
		request.SetArgument("pcubed_id", id);
		request.SetArgument("include_null", includeNull);
		AsyncOperation<GetRedisValuesResult> returnOperation = new AsyncOperation<GetRedisValuesResult>(m_requestManager, request, ParseGetRedisValuesResult);
		m_requestManager.SendRequest(request);
		return returnOperation;
	}

	/// <summary>
	/// Admin read of tiers, daily rewards, scoreboards and user counts. The min and max range and
	/// the day select which scoreboard slice is requested.
	/// </summary>
	public AsyncOperation<GetLeaderboardDataResult> GetLeaderboardData(int eventID, int scoreboardMinRange, int scoreboardMaxRange, int scoreboardDay)
	{
		Request request = new Request("/admin/event/get_leaderboard_data", m_userService.CurrentUser, Request.Type.POST);
		request.SetArgument("event_id", eventID);
		request.SetArgument("pcubed_id", m_userService.CurrentUser.PCubedID);
		request.SetArgument("scoreboard_min_range", scoreboardMinRange);
		request.SetArgument("scoreboard_max_range", scoreboardMaxRange);
		request.SetArgument("scoreboard_day", scoreboardDay);
		AsyncOperation<GetLeaderboardDataResult> returnOperation = new AsyncOperation<GetLeaderboardDataResult>(m_requestManager, request, ParseGetLeaderboardDataResult);
		m_requestManager.SendRequest(request);
		return returnOperation;
	}

	/// <summary>
	/// The parameter order is pcubedID then eventID, the reverse of most methods here. The id sent
	/// is the given pcubedID, not the current user's.
	/// </summary>
	public AsyncOperation<GetUserLeaderboardDataResult> GetUserLeaderboardData(int pcubedID, int eventID)
	{
		Request request = new Request("/admin/event/get_user_leaderboard_data", m_userService.CurrentUser, Request.Type.POST);
		request.SetArgument("event_id", eventID);
		request.SetArgument("pcubed_id", pcubedID);
		AsyncOperation<GetUserLeaderboardDataResult> returnOperation = new AsyncOperation<GetUserLeaderboardDataResult>(m_requestManager, request, ParseGetUserLeaderboardDataResult);
		m_requestManager.SendRequest(request);
		return returnOperation;
	}

    /// <summary>
    /// This setter and the three that follow post a data string for one event, then return the
    /// complete leaderboard configuration re-serialized as JSON strings.
    /// </summary>
    public AsyncOperation<GetLeaderboardDataResult> SetCurrentDailyRewards(int eventID, string data)
	{
		Request request = new Request("/admin/event/set_current_daily_rewards", m_userService.CurrentUser, Request.Type.POST);
		request.SetArgument("event_id", eventID);
		request.SetArgument("pcubed_id", m_userService.CurrentUser.PCubedID);
		request.SetArgument("data", data);
		AsyncOperation<GetLeaderboardDataResult> returnOperation = new AsyncOperation<GetLeaderboardDataResult>(m_requestManager, request, ParseGetLeaderboardDataResult);
		m_requestManager.SendRequest(request);
		return returnOperation;
	}

	public AsyncOperation<GetLeaderboardDataResult> SetCurrentTiers(int eventID, string data)
	{
		Request request = new Request("/admin/event/set_current_tiers", m_userService.CurrentUser, Request.Type.POST);
		request.SetArgument("event_id", eventID);
		request.SetArgument("pcubed_id", m_userService.CurrentUser.PCubedID);
		request.SetArgument("data", data);
		AsyncOperation<GetLeaderboardDataResult> returnOperation = new AsyncOperation<GetLeaderboardDataResult>(m_requestManager, request, ParseGetLeaderboardDataResult);
		m_requestManager.SendRequest(request);
		return returnOperation;
	}

	public AsyncOperation<GetLeaderboardDataResult> SetDefaultDailyRewards(int eventID, string data)
	{
		Request request = new Request("/admin/event/set_default_daily_rewards", m_userService.CurrentUser, Request.Type.POST);
		request.SetArgument("event_id", eventID);
		request.SetArgument("pcubed_id", m_userService.CurrentUser.PCubedID);
		request.SetArgument("data", data);
		AsyncOperation<GetLeaderboardDataResult> returnOperation = new AsyncOperation<GetLeaderboardDataResult>(m_requestManager, request, ParseGetLeaderboardDataResult);
		m_requestManager.SendRequest(request);
		return returnOperation;
	}

	public AsyncOperation<GetLeaderboardDataResult> SetDefaultTiers(int eventID, string data)
	{
		Request request = new Request("/admin/event/set_default_tiers", m_userService.CurrentUser, Request.Type.POST);
		request.SetArgument("event_id", eventID);
		request.SetArgument("pcubed_id", m_userService.CurrentUser.PCubedID);
		request.SetArgument("data", data);
		AsyncOperation<GetLeaderboardDataResult> returnOperation = new AsyncOperation<GetLeaderboardDataResult>(m_requestManager, request, ParseGetLeaderboardDataResult);
		m_requestManager.SendRequest(request);
		return returnOperation;
	}

	/// <summary>
	/// The same json string is sent twice, as both user_scores_json and data.
	/// </summary>
	public AsyncOperation<GetLeaderboardDataResult> SetLeaderboardUserCounts(string json)
	{
		Request request = new Request("/admin/event/set_leaderboard_user_counts", m_userService.CurrentUser, Request.Type.POST);
		request.SetArgument("pcubed_id", m_userService.CurrentUser.PCubedID);
		request.SetArgument("user_scores_json", json);
		request.SetArgument("data", json);
		AsyncOperation<GetLeaderboardDataResult> returnOperation = new AsyncOperation<GetLeaderboardDataResult>(m_requestManager, request, ParseGetLeaderboardDataResult);
		m_requestManager.SendRequest(request);
		return returnOperation;
	}

	/// <summary>
	/// Expects a successful response to contain an "event_data" list of dictionaries, each turned
	/// into an EventData. A failed request returns an empty list, never null.
	/// </summary>
	private static List<EventData> ParseEventResult(Request request)
	{
		List<EventData> returnEvents = new List<EventData>(10);
		if (request.IsSuccessful)
		{
			List<object> eventList = request.ResponseData["event_data"] as List<object>;

			for (int i = 0; i < eventList.Count; ++i)
			{
				IDictionary<string, object> eventEntry = eventList[i] as IDictionary<string, object>;
				EventData eventData = EventData.Parse(eventEntry);
				returnEvents.Add(eventData);
			}
		}
		return returnEvents;
	}

	/// <summary>
	/// Reads "event_data" as a single object, not a list. Only the parsed event's m list is kept,
	/// as Matches.
	/// </summary>
	private static GetOpponentsResult ParseGetOpponentsResult(Request request)
	{
		GetOpponentsResult returnValue = new GetOpponentsResult();
		if (request.IsSuccessful)
		{
			IDictionary<string, object> eventEntry = request.ResponseData["event_data"] as IDictionary<string, object>;
			EventData eventData = EventData.Parse(eventEntry);

			returnValue.Matches = eventData.m;
		}
		return returnValue;
	}

	/// <summary>
	/// Reads the user's score from the parsed event. Stars is optional and is converted with
	/// Convert.ToInt32, so a numeric string or a boxed long also works.
	/// </summary>
	private static UpdateScoreResult ParseUpdateScoreResult(Request request)
	{
		UpdateScoreResult returnValue = new UpdateScoreResult();
		if (request.IsSuccessful)
		{
			IDictionary<string, object> eventEntry = request.ResponseData["event_data"] as IDictionary<string, object>;
			EventData eventData = EventData.Parse(eventEntry);

			returnValue.UserScore = eventData.us;

			object obj;
			if (request.ResponseData.TryGetValue("st", out obj))
			{
				returnValue.Stars = Convert.ToInt32(obj);
			}
		}
		return returnValue;
	}

	/// <summary>
	/// Does not check IsSuccessful. The result is always built from ResponseData, and the optional
	/// callback runs with that result before it is returned to the operation.
	/// </summary>
	private static LimitedTimeEventService.RankedRewardResult ParseRankedRewardResult(Request request, Action<LimitedTimeEventService.RankedRewardResult> callback)
	{
		var rankedResult = LimitedTimeEventService.RankedRewardResult.CreateFromDataTree(request.ResponseData, null);
		if (callback != null)
		{
			callback(rankedResult);
		}
		return rankedResult;
	}

	/// <summary>
	/// Public so other code can parse chest replies. Each step checks for its key, so a reply
	/// without "chest", "ts" or "o" leaves that field at its default.
	/// </summary>
	public static OpenChestResult ParseOpenChestResult(Request request)
	{
		OpenChestResult returnValue = new OpenChestResult();
		if (request.IsSuccessful)
		{
			object obj;
			if (request.ResponseData.TryGetValue("chest", out obj))
			{
				// A direct cast: a "chest" value that is present but not a dictionary throws
				// InvalidCastException. A null value gets past the cast and is caught by the next
				// check.
				IDictionary<string, object> chestData = (IDictionary<string, object>)obj;
				if (chestData != null)
				{
					if (chestData.TryGetValue("ts", out obj))
					{
						try {
							// Convert.ToInt64 accepts numbers and numeric strings. A value such as
							// "12x" raises FormatException, which is recorded under the
							// AttackChestTimer label with the bad value and then rethrown, so the
							// parse still fails. Other conversion exceptions are not recorded.
							returnValue.UnlockTimestamp = Convert.ToInt64(obj);
						}
						catch (FormatException ex) {
							Fabric.Crashlytics.Crashlytics.RecordCustomException(
								"AttackChestTimer",
								"Invalid value: " + obj,
								ex.StackTrace
							);
							throw;
						}
					}
					// AllowedToOpen uses Convert.ToBoolean, which accepts a bool, a nonzero or
					// zero number, or the strings "True"/"False".
					if (chestData.TryGetValue("o", out obj))
					{
						returnValue.AllowedToOpen = Convert.ToBoolean(obj);
					}
				}
			}
		}
		return returnValue;
	}

    /// <summary>
    /// Same shape as ParseOpenChestResult, but under the "daily" object and with "nc" as the flag.
    /// </summary>
    public static DailyLoginResult ParseDailyLoginResult(Request request)
    {
        DailyLoginResult returnValue = new DailyLoginResult();
        if (request.IsSuccessful)
        {
            object obj;
            if (request.ResponseData.TryGetValue("daily", out obj))
            {
                IDictionary<string, object> dailyLoginData = (IDictionary<string, object>)obj;
                if (dailyLoginData != null)
                {
                    if (dailyLoginData.TryGetValue("ts", out obj))
                    {
                        try {
                            // Only a FormatException from the timestamp is recorded, with the
                            // value that failed, before it is rethrown to the operation.
                            returnValue.UnlockTimestamp = Convert.ToInt64(obj);
                        }
                        catch (FormatException ex) {
                            Fabric.Crashlytics.Crashlytics.RecordCustomException(
                                "GailyLoginGetRequest",
                                "Invalid value: " + obj,
                                ex.StackTrace
                            );
                            throw;
                        }
                    }
                    if (dailyLoginData.TryGetValue("nc", out obj))
                    {
                        returnValue.IsNewCalendar = Convert.ToBoolean(obj);
                    }
                }
            }
        }
        return returnValue;
    }

    /// <summary>
    /// Used by six request methods. Reads an optional "rewards" list and parses each entry with
    /// LeaderboardDailyReward.Parse, keeping the server's order.
    /// </summary>
    public static ClaimDailyRewardsResult ParseDailyRewardResult(Request request)
	{
		ClaimDailyRewardsResult returnValue = new ClaimDailyRewardsResult();
		// The list is created before the success check, so callers always get a list, empty when
		// the request failed or had no "rewards".
		returnValue.DailyRewards = new List<LeaderboardDailyReward>();
		object obj;
		if (request.IsSuccessful && request.ResponseData.TryGetValue("rewards", out obj))
		{
			List<object> dailyRewardData = (List<object>)obj;
			for (int i = 0; i < dailyRewardData.Count; ++i)
			{
				IDictionary<string, object> dailyRewardEntry = dailyRewardData[i] as IDictionary<string, object>;
				LeaderboardDailyReward dailyReward = LeaderboardDailyReward.Parse(dailyRewardEntry);
				returnValue.DailyRewards.Add(dailyReward);
			}
		}
		return returnValue;
	}

	/// <summary>
	/// No exception handling here, unlike the chest and daily parsers. A non-numeric "ts"
	/// propagates straight out of the parse.
	/// </summary>
	public static ResetEnergyResult ParseEnergyResetResult(Request request)
	{
		ResetEnergyResult returnValue = new ResetEnergyResult();
		if (request.IsSuccessful)
		{
			object obj;
			if (request.ResponseData.TryGetValue("energy", out obj))
			{
				IDictionary<string, object> energyResetData = (IDictionary<string, object>)obj;
				if (energyResetData != null)
				{
					if (energyResetData.TryGetValue("ts", out obj))
					{
						returnValue.Timestamp = Convert.ToInt64(obj);
					}
					if (energyResetData.TryGetValue("r", out obj))
					{
						returnValue.Reset = Convert.ToBoolean(obj);
					}
				}
			}
		}
		return returnValue;
	}

	/// <summary>
	/// MatchedUsers is built only when "matched_users" exists. Its capacity is preset to the
	/// server's count, and users are kept in server order.
	/// </summary>
	public static GetUsersByAliasResult ParseGetUsersByAliasResult(Request request)
	{
		GetUsersByAliasResult returnValue = new GetUsersByAliasResult();
		object obj;
		if (request.IsSuccessful && request.ResponseData.TryGetValue("matched_users", out obj))
		{
			List<object> users = obj as List<object>;
			List<UserByAlias> usersByAlias = new List<UserByAlias>(users.Count);
			for (int i = 0; i < users.Count; ++i)
			{
				Dictionary<string, object> userByAlias = users[i] as Dictionary<string, object>;
				UserByAlias user = new UserByAlias();
				if (userByAlias.TryGetValue("user_id", out obj))
				{
					// The "as string" casts mean a non-string id or alias becomes null rather than
					// throwing.
					user.ID = obj as string;
				}
				if (userByAlias.TryGetValue("alias", out obj))
				{
					user.Alias = obj as string;
				}
				usersByAlias.Add(user);
			}
			returnValue.MatchedUsers = usersByAlias;
		}
		return returnValue;
	}

	/// <summary>
	/// Both "store" and "offers" are looked up at the top level of ResponseData. The store
	/// dictionary only has to be present and non-null, and the timestamp and seed are read from
	/// "offers".
	/// </summary>
	public static ResetFomoSeedResult ParseResetFomoSeedResult(Request request)
	{
		ResetFomoSeedResult returnValue = new ResetFomoSeedResult();
		if (request.IsSuccessful)
		{
			object obj;
			if (request.ResponseData.TryGetValue("store", out obj))
			{
				IDictionary<string, object> storeData = (IDictionary<string, object>)obj;
				// If "offers" is missing or null, the result keeps Timestamp and Seed at 0 even
				// though "store" was present.
				if (storeData != null && request.ResponseData.TryGetValue("offers", out obj))
				{
					IDictionary<string, object> seedData = (IDictionary<string, object>)obj;
					if (seedData != null)
					{
						if (seedData.TryGetValue("ts", out obj))
						{
							returnValue.Timestamp = Convert.ToInt64(obj);
						}
                        if (seedData.TryGetValue("seed", out obj))
                        {
                            returnValue.Seed = Convert.ToInt64(obj);
                        }
                    }
				}
			}
		}
		return returnValue;
	}

	/// <summary>
	/// On success the "deleted" key must hold a list. Each item is turned into a string with
	/// Convert.ToString, so numeric keys arrive as their decimal text.
	/// </summary>
	private static DeleteUserResult ParseDeleteUserResult(Request request)
	{
		DeleteUserResult returnValue = new DeleteUserResult();
		if (request.IsSuccessful)
		{
			List<object> list = request.ResponseData["deleted"] as List<object>;
			List<String> deletedList = new List<String>();
			for (int i = 0; i < list.Count; ++i)
			{
				String key = Convert.ToString(list[i]);
				deletedList.Add(key);
			}
			returnValue.DeletedKeys = deletedList;
		}
		return returnValue;
	}

	/// <summary>
	/// Unboxes "deleted" directly, so on success the value must be a boxed bool. A number such as 1
	/// would throw InvalidCastException.
	/// </summary>
	private static DeleteRedisKeyResult ParseDeleteRedisKeyResult(Request request)
	{
		DeleteRedisKeyResult returnValue = new DeleteRedisKeyResult();
		if (request.IsSuccessful)
		{
			bool deleted = (bool)request.ResponseData["deleted"];
			returnValue.Deleted = deleted;
		}
		return returnValue;
	}

	/// <summary>
	/// Same conversion as ParseDeleteUserResult, applied to the "keys" list. Keys keep the server's
	/// order.
	/// </summary>
	private static GetRedisKeysResult ParseGetRedisKeysResult(Request request)
	{
		GetRedisKeysResult returnValue = new GetRedisKeysResult();
		if (request.IsSuccessful)
		{
			List<object> list = request.ResponseData["keys"] as List<object>;
			List<String> keysList = new List<String>();
			for (int i = 0; i < list.Count; ++i)
			{
				String key = Convert.ToString(list[i]);
				keysList.Add(key);
			}
			returnValue.Keys = keysList;
		}
		return returnValue;
	}

	/// <summary>
	/// Builds one display line per key. For key "a" with value 5 and ttl 60 the line is "a -&gt; 5
	/// (60)"; without a ttl it is "a -&gt; 5"; a null entry becomes "null".
	/// </summary>
	private static GetRedisValuesResult ParseGetRedisValuesResult(Request request)
	{
		GetRedisValuesResult returnValue = new GetRedisValuesResult();
		if (request.IsSuccessful)
		{
			object obj = null;
			if (request.ResponseData.TryGetValue("result", out obj))
			{
				// "result" must be a Dictionary<string, object>. Its keys are already unique, so
				// the Add calls below cannot hit a duplicate key.
				Dictionary<string, object> resultData = (Dictionary<string, object>)obj;
				Dictionary<string, string> keysToValues = new Dictionary<string, string>();
				foreach (KeyValuePair<string, object> k2v in resultData)
				{
					string key = k2v.Key;
					Dictionary<string, object> data = (Dictionary<string, object>)k2v.Value;
					// Casting a null value to a dictionary succeeds, so the null check can follow
					// the cast. Null entries skip the line building.
					if (k2v.Value == null)
					{
						keysToValues.Add(key, "null");
						continue;
					}
					// Each part is optional: an entry with neither "value" nor "ttl" yields just
					// "key -> ".
					string line = key + " -> ";
					if (data.ContainsKey("value"))
					{
						line += data["value"];
					}
					if (data.ContainsKey("ttl"))
					{
						line += string.Format(" ({0})", data["ttl"]);
					}
					keysToValues.Add(key, line);
				}
				returnValue.KeysToValues = keysToValues;
			}
		}
		return returnValue;
	}

	/// <summary>
	/// Every section that is present is turned back into JSON text with MiniJSON, so admin screens
	/// can show or edit it as a string. A failed request returns all fields null.
	/// </summary>
	private static GetLeaderboardDataResult ParseGetLeaderboardDataResult(Request request)
	{
		GetLeaderboardDataResult returnValue = new GetLeaderboardDataResult();
		if (request.IsSuccessful)
		{
			object obj = null;
			if (request.ResponseData.TryGetValue("current_tiers", out obj))
			{
				returnValue.CurrentTiers = MiniJSON.Json.Serialize(obj);
			}
			if (request.ResponseData.TryGetValue("current_daily_rewards", out obj))
			{
				returnValue.CurrentDailyRewards = MiniJSON.Json.Serialize(obj);
			}
			if (request.ResponseData.TryGetValue("default_tiers", out obj))
			{
				returnValue.DefaultTiers = MiniJSON.Json.Serialize(obj);
			}
			if (request.ResponseData.TryGetValue("default_daily_rewards", out obj))
			{
				returnValue.DefaultDailyRewards = MiniJSON.Json.Serialize(obj);
			}
			if (request.ResponseData.TryGetValue("scoreboard", out obj))
			{
				returnValue.Scoreboards = MiniJSON.Json.Serialize(obj);
			}
			if (request.ResponseData.TryGetValue("scoreboard_user_counts", out obj))
			{
				returnValue.ScoreboardUserCounts = MiniJSON.Json.Serialize(obj);
			}
		}
		return returnValue;
	}

	/// <summary>
	/// Shared by the admin score and leaderboard-data methods. It collects per-day scoreboards, the
	/// claimed reward list and the user's current state.
	/// </summary>
	private static GetUserLeaderboardDataResult ParseGetUserLeaderboardDataResult(Request request)
	{
		GetUserLeaderboardDataResult returnValue = new GetUserLeaderboardDataResult();
		// ScoreBoards is allocated before the success check, so it is an empty list rather than
		// null on failure.
		returnValue.ScoreBoards = new List<UserLeaderboardData>();
		if (request.IsSuccessful)
		{
			object obj;
			if (request.ResponseData.TryGetValue("scoreboards", out obj))
			{
				List<object> boards = obj as List<object>;
				for (int i = 0; i < boards.Count; ++i)
				{
					UserLeaderboardData boardData = new UserLeaderboardData();
					Dictionary<string, object> dict = boards[i] as Dictionary<string, object>;
					object objData = null;
					if (dict.TryGetValue("day", out objData))
					{
						// Each board field is unboxed as long and must arrive as a boxed long. A
						// boxed int or double would throw InvalidCastException, and a missing
						// field stays 0.
						boardData.Day = (long)objData;
					}
					if (dict.TryGetValue("rank", out objData))
					{
						boardData.Rank = (long)objData;
					}
					if (dict.TryGetValue("tier", out objData))
					{
						boardData.Tier = (long)objData;
					}
					if (dict.TryGetValue("score", out objData))
					{
						boardData.Score = (long)objData;
					}
					returnValue.ScoreBoards.Add(boardData);
				}
			}
			// ClaimedRewards is created only when the key exists. Non-string entries become null
			// through the "as string" cast.
			if (request.ResponseData.TryGetValue("claimed_rewards", out obj))
			{
				List<object> reward = obj as List<object>;
				returnValue.ClaimedRewards = new List<string>();
				for (int i = 0; i < reward.Count; ++i)
				{
					string day = reward[i] as string;
					returnValue.ClaimedRewards.Add(day);
				}
			}
			// The user state is parsed with LeaderboardEntry.Parse. Without "user_state",
			// UserState keeps its default value.
			if (request.ResponseData.TryGetValue("user_state", out obj))
			{
				IDictionary<string, object> userState = obj as IDictionary<string, object>;
				LeaderboardEntry userData = LeaderboardEntry.Parse(userState);
				returnValue.UserState = userData;
			}
		}
		return returnValue;
	}
}
