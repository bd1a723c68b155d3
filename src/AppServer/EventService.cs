/*
 * Sends event, matchmaking, score, raid-message and chest requests for the current user and turns
 * the responses into typed results. Each request method builds a POST Request bound to
 * m_userService.CurrentUser and sets its arguments. It then wraps the request in an operation,
 * paired with a parse callback where a result is expected, before passing it to
 * m_requestManager.SendRequest, and returns that operation. The parsers start from default values
 * and fill them only when the request succeeded. The event-shaped ones read the response's
 * event_data through EventData.Parse.
 */
using System;
using System.Collections.Generic;

namespace AppServer
{
    /// <summary>
    /// This service class is used to send user event requests to server.
    /// </summary>
    public class EventService : OnlineService
    {
        #region Request
        /// <summary>
        /// Refreshes the specified events for the current user.
        /// </summary>
        public AsyncOperation<List<EventData>> RefreshEvents(long eventId)
        {
            AsyncOperation<List<EventData>> op = null;

            Request request = new Request("/event", m_userService.CurrentUser, Request.Type.POST);
            // The single-id overload sends event_id; the list overload below sends event_ids. Both
            // post to /event and share ParseEventResult.
            request.SetArgument("event_id", eventId);

            op = new AsyncOperation<List<EventData>>(m_requestManager, request, ParseEventResult);
            m_requestManager.SendRequest(request);

            return op;
        }

        /// <summary>
        /// Refreshes the specified events for the current user.
        /// </summary>
        public AsyncOperation<List<EventData>> RefreshEvents(IList<long> eventIds)
        {
            AsyncOperation<List<EventData>> op = null;

            Request request = new Request("/event", m_userService.CurrentUser, Request.Type.POST);
            request.SetArgument("event_ids", eventIds);

            op = new AsyncOperation<List<EventData>>(m_requestManager, request, ParseEventResult);
            m_requestManager.SendRequest(request);

            return op;
        }

        /// <summary>
        /// Gets the matchmaked opponent for the current user.
        /// </summary>
        public AsyncOperation<GetOpponentsResult> GetOpponents(long eventId)
        {
            // The response's event_data is read as one event whose m list supplies the opponents.
            Request request = new Request("/2/event/matchmake", m_userService.CurrentUser, Request.Type.POST);
            request.SetArgument("event_id", eventId);

            AsyncOperation<GetOpponentsResult> op = new AsyncOperation<GetOpponentsResult>(m_requestManager, request, ParseMatchmakeResult);
            m_requestManager.SendRequest(request);

            return op;
        }

        /// <summary>
        /// Updates the current users score.
        /// </summary>
		public AsyncOperation<UpdateScoreResult> UpdateScore(long eventId, long defenderPlayerID, int score, int powerLevel, int defenderPower, int attackersKilled, int defendersKilled, int attackersTotal, int defendersTotal, int raidLocation, string avatarCharacterID)
        {
            Request request = new Request("/event/update_score", m_userService.CurrentUser, Request.Type.POST);
            // Several argument names differ from the parameter names: powerLevel goes out as
            // "power", defenderPlayerID as "defender_id" and avatarCharacterID as "monster_id".
            request.SetArgument("event_id", eventId);
            request.SetArgument("defender_id", defenderPlayerID);
            request.SetArgument("score", score);
            request.SetArgument("power", powerLevel);
            request.SetArgument("defender_power", defenderPower);
            request.SetArgument("attackers_killed", attackersKilled);
            request.SetArgument("defenders_killed", defendersKilled);
			request.SetArgument("monster_id", avatarCharacterID);
            request.SetArgument("attackers_total", attackersTotal);
            request.SetArgument("defenders_total", defendersTotal);
            request.SetArgument("raid_location", raidLocation);
            
            AsyncOperation<UpdateScoreResult> op = new AsyncOperation<UpdateScoreResult>(m_requestManager, request, ParseUpdateScoreResult);
            m_requestManager.SendRequest(request);

            return op;
        }

        /// <summary>
        /// Resets the users raided message queue.
        /// </summary>
        public BasicAsyncOperation ResetRaidedMessages()
        {
            // The request carries only the current user, and BasicAsyncOperation is created
            // without a parse callback, so no typed result comes back.
            Request request = new Request("/event/reset_msgs", m_userService.CurrentUser, Request.Type.POST);
            BasicAsyncOperation op = new BasicAsyncOperation(m_requestManager, request);
            m_requestManager.SendRequest(request);

            return op;
        }


        /// <summary>
        /// Opens the chest.
        /// </summary>
        public AsyncOperation<OpenChestResult> OpenChest()
        {
            // No arguments are set; the chest is picked by the current user alone.
            Request request = new Request("/chest/open", m_userService.CurrentUser, Request.Type.POST);

            AsyncOperation<OpenChestResult> op = new AsyncOperation<OpenChestResult>(m_requestManager, request, ParseOpenChestResult);
            m_requestManager.SendRequest(request);

            return op;
        }
        
        #endregion Request
         
        #region MatchMake Result
        /// <summary>
        /// A, B and C hold m[0], m[1] and m[2] in that order; any slot beyond the number of
        /// matchmade entries stays null.
        /// </summary>
        public struct GetOpponentsResult 
        {
            public LeaderboardEntry A;
            public LeaderboardEntry B;
            public LeaderboardEntry C;

            public override string ToString()
            {
                // One entry per line; string.Format prints a null slot as an empty line.
                return string.Format("{0}\n{1}\n{2}", A, B, C);
            }
        }
        #endregion MatchMake Result

        #region Update Score Result
        /// <summary>
        /// UserScore comes from the event's us entry, and Stars comes from the top-level st key
        /// rather than from event_data.
        /// </summary>
        public struct UpdateScoreResult
        {
            public LeaderboardEntry UserScore;
            public int Stars;
        }
        #endregion Score Result

        #region OpenChest Result
        /// <summary>
        /// The values are set explicitly to 0 and 1, so reordering the members does not change
        /// them.
        /// </summary>
        public enum ChestType
        {
            Defender = 0
            , Attacker = 1
        }

        /// <summary>
        /// Contains information about reward treasure chest
        /// </summary>
        public struct OpenChestResult
        {
            /// <summary>
            /// Whether the user is allowed to open chest
            /// </summary>
            public bool AllowedToOpen;

            /// <summary>
            /// When the chest will be unlocked, this is a UTC time in milliseconds since 1970
            /// </summary>
            public long UnlockTimestamp;
        }
        #endregion OpenChest Result

        #region Result Parsing
        /// <summary>
        /// Parse the event request result as a list of events.
        /// </summary>
        private static List<EventData> ParseEventResult(Request request)
        {
            // A capacity of 10 is only a starting size, and the list grows past it. A failed
            // request returns this list empty rather than null.
            List<EventData> eventList = new List<EventData>(10);
            if (request.IsSuccessful) 
            {
                // On success, event_data must be present and must be a list of event dictionaries,
                // since data.Count is read without a check.
                List<object> data = request.ResponseData["event_data"] as List<object>;

                for (int idx = 0; idx < data.Count; ++idx)
                {
                    IDictionary<string, object> eventResult = data[idx] as IDictionary<string, object>;
                    EventData parsedEvent = EventData.Parse(eventResult);
                    eventList.Add(parsedEvent);
                }                
            }

            return eventList;
        }

        /// <summary>
        /// Parse the matchmake result.
        /// </summary>
        private static GetOpponentsResult ParseMatchmakeResult(Request request)
        {
            // On failure the default struct is returned, with A, B and C all null.
            GetOpponentsResult opponents = new GetOpponentsResult();
            if (request.IsSuccessful)
            {
                IDictionary<string, object> eventData = request.ResponseData["event_data"] as IDictionary<string, object>;
                EventData parsedEvent = EventData.Parse(eventData);
                // Each slot checks both null and count. For example, two matchmade entries fill A
                // and B and leave C null; a missing m leaves all three null.
                if (parsedEvent.m != null && parsedEvent.m.Count > 0)
                    opponents.A = parsedEvent.m[0];
                if (parsedEvent.m != null && parsedEvent.m.Count > 1)
                    opponents.B = parsedEvent.m[1];
                if (parsedEvent.m != null && parsedEvent.m.Count > 2)
                    opponents.C = parsedEvent.m[2];
            }
            return opponents;
        }

        /// <summary>
        /// Parse the update score result.
        /// </summary>
        private static UpdateScoreResult ParseUpdateScoreResult(Request request)
        {
            UpdateScoreResult result = new UpdateScoreResult();
            if (request.IsSuccessful)
            {
                // Here event_data is a single dictionary, not a list as in ParseEventResult.
                IDictionary<string, object> eventData = request.ResponseData["event_data"] as IDictionary<string, object>;
                EventData parsedEvent = EventData.Parse(eventData);
                // UserScore is null when the event has no us dictionary.
                result.UserScore = parsedEvent.us;

                object stars;
                if (request.ResponseData.TryGetValue("st", out stars))
                {
                    // Convert.ToInt32 accepts any numeric form. For example, a boxed long 3 or the
                    // string "3" both give Stars = 3, and a missing st leaves 0.
                    result.Stars = Convert.ToInt32(stars);
                }
            }

            return result;
        }

        /// <summary>
        /// Parse the open chest response.
        /// </summary>
        public static OpenChestResult ParseOpenChestResult(Request request)
        {
            // The defaults, AllowedToOpen false and UnlockTimestamp 0, are returned when the
            // request failed or has no chest key.
            OpenChestResult result = new OpenChestResult();
            object chest;
            if (request.IsSuccessful && request.ResponseData.TryGetValue("chest", out chest))
            {
                // The explicit cast throws InvalidCastException for a non-dictionary value. A null
                // chest passes the cast and is skipped by the null check below.
                IDictionary<string, object> chestData = (IDictionary<string, object>)chest;
                if (chestData != null)
                {
                    // chest is reused as the out variable for the inner values; the outer value is
                    // no longer needed after the cast.
                    if (chestData.TryGetValue("ts", out chest)) 
                        result.UnlockTimestamp = Convert.ToInt64(chest);
                    // Convert.ToBoolean takes a bool, a number (any nonzero is true) or the
                    // strings "True" and "False".
                    if (chestData.TryGetValue("o", out chest)) 
                        result.AllowedToOpen = Convert.ToBoolean(chest);
                } 
            }
            return result;
        }
        #endregion Result Parsing
    }
}
