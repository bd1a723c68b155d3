/*
 * Turns one decoded server object into a user. Only "id" is required; a missing alias or banned
 * field leaves null or false.
 */
using System;
using System.Collections.Generic;

namespace AppServer
{
    /// <summary>
    /// The player as the game server knows them: {"id", "alias", "banned"}.
    /// </summary>
    public class OnlineServiceUser
    {
        public long PCubedID;
        public string Alias;
        public bool Banned;

        public static OnlineServiceUser Parse(IDictionary<string, object> data)
        {
            var user = new OnlineServiceUser();
            // A missing "id" throws, and the value may be a number or numeric text.
            user.PCubedID = Convert.ToInt64(data["id"]);
            object alias;
            if (data.TryGetValue("alias", out alias))
            {
                // A non-string alias becomes null.
                user.Alias = alias as string;
            }
            object banned;
            if (data.TryGetValue("banned", out banned))
            {
                user.Banned = Convert.ToBoolean(banned);
            }
            return user;
        }

        public override string ToString()
        {
            // Prints, for example, "42 (abc)", or "42 ()" when there is no alias.
            return string.Format("{0} ({1})", PCubedID, Alias);
        }
    }
}
