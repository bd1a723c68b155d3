// Part of the PCubed backend client stand-in: the player's public state, a text other players and
// the game's operators may read, kept by the server stand-in for the logged-in player.
using System;
using System.Collections.Generic;

namespace MelriLor.PCubed.Services
{
    public class PublicUserStateService
    {
        private readonly UserService m_userService;

        internal PublicUserStateService(UserService userService)
        {
            m_userService = userService;
        }

        /// <summary>
        /// Replaces the player's public state; the callback is told whether the backend took it.
        /// </summary>
        public AsyncPCubedOperation<bool> SetCurrentUserState(string state, Action<bool> callback)
        {
            Error error;
            var answer = Backend.Post("user_state/public/set", new Dictionary<string, object> { { "state", state } }, m_userService.SessionId, out error);
            if (callback != null)
            {
                callback(answer != null);
            }
            return new AsyncPCubedOperation<bool>(answer != null, error, answer);
        }
    }
}
