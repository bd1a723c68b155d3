// Stand-in for the game server (/dkc/..., the signed JSON POSTs of the game's RequestManager) and the
// PCubed backend (/pcubed/...), on 127.0.0.1. State lives in memory as keys and values, the form the
// admin routes read and delete; answers are computed from the requests: a login makes a user,
// update_score ranks the scores it was sent, matchmake picks among the users and bots it holds,
// chest/open, daily/get and the energy routes keep timers. Every receipt is refused.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;

namespace GameServer
{
    public sealed partial class Server : IDisposable
    {
        public const int DefaultPort = 8470;
        private const long CalendarSeconds = 7 * 86400, ClaimSeconds = 7 * 86400;

        // Game-server error codes (the game's AppServer.Error) and backend ones (MelriLor.PCubed.Error).
        private const int UnknownError = 1, InvalidSession = 3, InvalidHash = 4, InvalidNonce = 5, InvalidArgument = 6, NotFound = 7, AlreadyClaimed = 8;
        private const int PCubedInvalidToken = 3, PCubedInvalidSession = 6, PCubedInvalidReceipt = 7, PCubedNotFound = 8;

        private readonly HttpListener m_listener = new HttpListener();
        private readonly Dictionary<string, JsonNode> m_keys = new Dictionary<string, JsonNode>();
        private readonly object m_lock = new object();
        private Thread m_thread;
        private long m_nextUserId = 1000;

        public Server(int port)
        {
            Port = port;
            m_listener.Prefixes.Add(Url + "/");
            string[] bots = { "Easy", "Medium", "Hard" };
            for (int i = 0; i < bots.Length; ++i)
            {
                m_keys["bot:" + (i + 1)] = new JsonObject { ["id"] = (long)(i + 1), ["alias"] = bots[i] + " Bot", ["bot_type"] = bots[i], ["power"] = (long)(100 * Math.Pow(5, i)), ["monster_id"] = "" };
            }
            // The week's event, running from the start.
            AddEvent(1, "Weekly", Now, Now + CalendarSeconds);
        }

        public int Port { get; private set; }
        public string Url { get { return "http://127.0.0.1:" + Port; } }

        /// <summary>Moves the server's clock against this machine's.</summary>
        public TimeSpan ClockOffset { get; set; }

        public long Now { get { return DateTimeOffset.UtcNow.Add(ClockOffset).ToUnixTimeSeconds(); } }

        /// <summary>A loopback port nothing listens on.</summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Start()
        {
            m_listener.Start();
            m_thread = new Thread(Serve) { IsBackground = true, Name = "GameServer" };
            m_thread.Start();
        }

        public void Dispose()
        {
            if (m_listener.IsListening)
            {
                m_listener.Stop();
            }
            m_listener.Close();
        }

        /// <summary>A support message for a player, claimed once through /valvania/support/claim.</summary>
        public void AddSupportMessage(long pcubedId, int messageId)
        {
            lock (m_lock) m_keys["support:" + pcubedId + ":" + messageId] = new JsonObject { ["claimed"] = false };
        }

        /// <summary>A gift for every player, marked read once each through /valvania/messaging/mark_read.</summary>
        public void AddGlobalGift(string guid)
        {
            lock (m_lock) m_keys["gift:" + guid] = new JsonObject();
        }

        /// <summary>
        /// A backend message for a player: {"guid", "typed_id", "event_id", "data": {...}}, expiring
        /// at "expiry" (epoch seconds) or in seven days; listed until it is marked read.
        /// </summary>
        public void AddMessage(long pcubedId, string messageJson)
        {
            var message = (JsonObject)JsonNode.Parse(messageJson);
            message["read"] = false;
            message["expiry"] = message["expiry"] == null ? Now + CalendarSeconds : (long)message["expiry"];
            lock (m_lock) m_keys["message:" + pcubedId + ":" + (string)message["guid"]] = message;
        }

        /// <summary>
        /// A leaderboard event from start to end (epoch seconds); the backend lists it from its start
        /// until ClaimSeconds after its end, while its results can be claimed.
        /// </summary>
        public void AddEvent(long id, string name, long start, long end)
        {
            lock (m_lock) m_keys["event:" + id] = new JsonObject { ["id"] = id, ["name"] = name, ["start"] = start, ["end"] = end };
        }

        /// <summary>A player who has uploaded a dungeon (/2/user/update's fields, as JSON) but is not signed in here.</summary>
        public long AddPlayer(string alias, string stateJson)
        {
            lock (m_lock)
            {
                long userId = m_nextUserId++;
                m_keys["user:" + userId] = new JsonObject { ["id"] = userId, ["alias"] = alias, ["state"] = JsonNode.Parse(stateJson) };
                return userId;
            }
        }

        /// <summary>Bans a player from the game server; its user object says so from then on.</summary>
        public void Ban(long pcubedId)
        {
            lock (m_lock) m_keys["user:" + pcubedId]["banned"] = true;
        }

        /// <summary>A remote config resource for a config version: an asset of that name with these fields.</summary>
        public void SetRemoteConfig(int version, string name, string assetJson)
        {
            lock (m_lock) m_keys["config:" + version + ":" + name] = JsonNode.Parse(assetJson);
        }

        void Serve()
        {
            while (m_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = m_listener.GetContext();
                }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    return;
                }
                Reply reply;
                try
                {
                    lock (m_lock) reply = Handle(context.Request);
                }
                catch (Exception e) when (e is KeyNotFoundException || e is InvalidCastException || e is FormatException || e is InvalidOperationException || e is NullReferenceException || e is System.Text.Json.JsonException)
                {
                    reply = Fail(400, InvalidArgument, e.Message);
                }
                try
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(reply.Body);
                    context.Response.StatusCode = reply.Status;
                    context.Response.ContentType = "application/json";
                    context.Response.ContentLength64 = bytes.Length;
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
                catch (HttpListenerException)
                {
                }
            }
        }

        struct Reply
        {
            public int Status;
            public string Body;
        }

        static Reply Ok(JsonObject answer)
        {
            return new Reply { Status = 200, Body = answer.ToJsonString() };
        }

        static Reply Fail(int status, int code, string message)
        {
            return new Reply { Status = status, Body = new JsonObject { ["error"] = new JsonObject { ["code"] = code, ["message"] = message } }.ToJsonString() };
        }

        Reply Handle(HttpListenerRequest request)
        {
            string path = request.Url.AbsolutePath;
            if (request.HttpMethod == "GET" && path == "/pcubed/config/payload")
            {
                JsonNode asset;
                string name = request.QueryString["name"];
                if (!m_keys.TryGetValue("config:" + request.QueryString["version"] + ":" + name, out asset))
                {
                    return Fail(404, NotFound, "no such resource");
                }
                return Ok(new JsonObject { [name] = asset.DeepClone() });
            }
            if (request.HttpMethod != "POST")
            {
                return Fail(405, InvalidArgument, "POST only");
            }
            string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
            var args = JsonNode.Parse(body) as JsonObject;
            if (args == null)
            {
                return Fail(400, InvalidArgument, "body is not a JSON object");
            }
            if (path.StartsWith("/pcubed/"))
            {
                return HandleBackend(path.Substring("/pcubed".Length), args, request.Headers["session-id"]);
            }
            if (!path.StartsWith("/dkc/"))
            {
                return Fail(404, NotFound, "no route " + path);
            }

            // RequestManager hashes the body, then the session id, then the "dkc-n" header (a
            // GET's nonce; a POST carries its nonce in the body as "dkc-n").
            string session = request.Headers["session-id"] ?? string.Empty;
            string expected = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(body + session + (request.Headers["dkc-n"] ?? string.Empty)))).ToLowerInvariant();
            if (request.Headers["dkc-rh"] != expected)
            {
                return Fail(400, InvalidHash, "request hash does not match");
            }
            string nonce = (string)args["dkc-n"];
            if (nonce == null || !Regex.IsMatch(nonce, "^[0-9a-f]{64}$") || m_keys.ContainsKey("nonce:" + nonce))
            {
                return Fail(400, InvalidNonce, "nonce missing or used before");
            }
            m_keys["nonce:" + nonce] = 1;
            JsonNode id;
            if (!m_keys.TryGetValue("session:" + session, out id))
            {
                return Fail(401, InvalidSession, "no such session");
            }
            return HandleGame(path.Substring("/dkc".Length), args, (long)id);
        }

        Reply HandleBackend(string route, JsonObject args, string session)
        {
            switch (route)
            {
                case "/user/login":
                {
                    string type = (string)args["type"], token = (string)args["token"];
                    JsonNode account;
                    if (!m_keys.TryGetValue("account:" + token, out account) || (string)account["type"] != type)
                    {
                        if (type != "guid" || account != null)
                        {
                            return Fail(401, PCubedInvalidToken, "unknown " + type + " token");
                        }
                        // An anonymous (GUID) account is registered at its first login.
                        long userId = m_nextUserId++;
                        account = new JsonObject { ["pcubed_id"] = userId, ["type"] = type, ["id"] = token, ["token"] = token, ["alias"] = "Player" + userId };
                        m_keys["account:" + token] = account;
                        m_keys["user:" + userId] = new JsonObject { ["id"] = userId, ["alias"] = "Player" + userId };
                    }
                    string sessionId = Guid.NewGuid().ToString("N");
                    m_keys["session:" + sessionId] = (long)account["pcubed_id"];
                    var user = new JsonObject
                    {
                        ["pcubed_id"] = (long)account["pcubed_id"],
                        ["alias"] = (string)account["alias"],
                        ["session_id"] = sessionId,
                        ["auth"] = new JsonArray(new JsonObject { ["type"] = type, ["id"] = (string)account["id"], ["token"] = token })
                    };
                    // The clock the client syncs to, to the millisecond, so its whole seconds match the server's.
                    return Ok(new JsonObject { ["user"] = user, ["time"] = DateTimeOffset.UtcNow.Add(ClockOffset).ToUnixTimeMilliseconds() / 1000.0 });
                }
                case "/config/latest":
                {
                    string prefix = "config:" + (long)args["version"] + ":";
                    var resources = new JsonArray();
                    foreach (var key in m_keys.Keys.Where(k => k.StartsWith(prefix)).OrderBy(k => k))
                    {
                        string name = key.Substring(prefix.Length);
                        resources.Add(new JsonObject { ["name"] = name, ["url"] = "/pcubed/config/payload?version=" + (long)args["version"] + "&name=" + Uri.EscapeDataString(name) });
                    }
                    return Ok(new JsonObject { ["resources"] = resources });
                }
                case "/messaging/get":
                case "/messaging/mark_read":
                {
                    JsonNode id;
                    if (session == null || !m_keys.TryGetValue("session:" + session, out id))
                    {
                        return Fail(401, PCubedInvalidSession, "no such session");
                    }
                    string prefix = "message:" + (long)id + ":";
                    if (route == "/messaging/get")
                    {
                        // Each listed event is announced to every player (a broadcast leaderboard
                        // event message, type 1, naming it); once it has ended, each player ranked in
                        // it also gets one of their own for its results (typed id 1), listed until
                        // marked read.
                        var broadcasts = new List<JsonNode>();
                        foreach (var listedEvent in m_keys.Where(p => p.Key.StartsWith("event:") && (long)p.Value["start"] <= Now && Now < (long)p.Value["end"] + ClaimSeconds).ToList())
                        {
                            long eventId = (long)listedEvent.Value["id"], end = (long)listedEvent.Value["end"], expiry = end + ClaimSeconds;
                            broadcasts.Add(new JsonObject { ["guid"] = "event-" + eventId, ["recipient"] = "broadcast", ["event_id"] = eventId, ["expiry"] = expiry, ["data"] = new JsonObject { ["message_type_enum"] = 1L } });
                            if (Now >= end && !m_keys.ContainsKey(prefix + "result-" + eventId) && Ranked(eventId).Any(e => (long)e["id"] == (long)id))
                            {
                                m_keys[prefix + "result-" + eventId] = new JsonObject { ["guid"] = "result-" + eventId, ["typed_id"] = 1L, ["event_id"] = eventId, ["read"] = false, ["expiry"] = expiry, ["data"] = new JsonObject { ["message_type_enum"] = 1L } };
                            }
                        }
                        // Unread messages that have not expired.
                        var messages = broadcasts.Concat(m_keys.Where(p => p.Key.StartsWith(prefix) && !(bool)p.Value["read"] && (long)p.Value["expiry"] > Now).OrderBy(p => p.Key).Select(p => p.Value));
                        // With the raided messages the game server holds until the player resets them.
                        JsonNode raided;
                        if (m_keys.TryGetValue("msgs:" + (long)id, out raided))
                        {
                            messages = messages.Concat((JsonArray)raided);
                        }
                        return Ok(new JsonObject { ["messages"] = new JsonArray(messages.Select(m => m.DeepClone()).ToArray()) });
                    }
                    JsonNode message;
                    if (!m_keys.TryGetValue(prefix + (string)args["guid"], out message) || (bool)message["read"])
                    {
                        return Fail(404, PCubedNotFound, "no unread message " + (string)args["guid"]);
                    }
                    message["read"] = true;
                    return Ok(new JsonObject { ["guid"] = (string)args["guid"] });
                }
                case "/events/current":
                case "/events/ranked_reward":
                case "/user_state/public/set":
                case "/device/register":
                {
                    JsonNode id;
                    if (session == null || !m_keys.TryGetValue("session:" + session, out id))
                    {
                        return Fail(401, PCubedInvalidSession, "no such session");
                    }
                    if (route == "/events/current")
                    {
                        var listed = m_keys.Where(p => p.Key.StartsWith("event:") && (long)p.Value["start"] <= Now && Now < (long)p.Value["end"] + ClaimSeconds);
                        return Ok(new JsonObject { ["events"] = new JsonArray(listed.OrderBy(p => (long)p.Value["id"]).Select(p => p.Value.DeepClone()).ToArray()) });
                    }
                    if (route == "/events/ranked_reward")
                    {
                        return Ok(RankedReward((long)args["event_id"], (long)id));
                    }
                    m_keys[(route == "/device/register" ? "device:" : "public_state:") + (long)id] = route == "/device/register" ? args.DeepClone() : args["state"].DeepClone();
                    return Ok(new JsonObject());
                }
                case "/receipt/validate":
                    return Fail(400, PCubedInvalidReceipt, "receipt refused");
                case "/receipt/close":
                    return Ok(new JsonObject { ["closed"] = true });
            }
            return Fail(404, NotFound, "no route /pcubed" + route);
        }
    }
}
