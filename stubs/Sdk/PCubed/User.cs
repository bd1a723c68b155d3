// Part of the PCubed backend client stand-in: a backend account, with the sign-in services it is
// known by and, once logged in, its id, alias and session.
using System;
using System.Collections.Generic;

namespace MelriLor.PCubed
{
    public class User
    {
        public User(string type, string id, string token)
        {
            PrimaryAuthService = new AuthServiceInfo(type, id, token);
            AllAuthServices = new List<AuthServiceInfo> { PrimaryAuthService };
        }

        public long PCubedID { get; private set; }
        public string Alias { get; private set; }
        public string SessionID { get; private set; }
        public AuthServiceInfo PrimaryAuthService { get; private set; }
        public List<AuthServiceInfo> AllAuthServices { get; private set; }

        /// <summary>
        /// Reads the backend's user object: {"pcubed_id", "alias", "session_id", "auth": [{"type", "id", "token"}]}.
        /// </summary>
        internal static User Parse(IDictionary<string, object> data)
        {
            var auth = new List<AuthServiceInfo>();
            foreach (IDictionary<string, object> entry in (List<object>)data["auth"])
            {
                auth.Add(new AuthServiceInfo((string)entry["type"], (string)entry["id"], (string)entry["token"]));
            }
            var user = new User(auth[0].Type, auth[0].ID, auth[0].Token);
            user.AllAuthServices = auth;
            user.PCubedID = Convert.ToInt64(data["pcubed_id"]);
            user.Alias = data["alias"] as string;
            object session;
            user.SessionID = data.TryGetValue("session_id", out session) ? session as string : null;
            return user;
        }

        public override string ToString()
        {
            return string.Format("{0} ({1})", PCubedID, Alias);
        }
    }
}
