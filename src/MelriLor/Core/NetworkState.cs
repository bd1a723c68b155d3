/*
 * Holds one online or offline status for the whole game and raises NetworkStateChanged only when
 * SetState actually changes it.
 */
using System;

namespace MelriLor.Core
{
    /// <summary>
    /// Whether the game is online, told to listeners when it changes.
    /// </summary>
    public static class NetworkState
    {
        public enum Status
        {
            Offline,
            Online
        }

        public static event Action<Status> NetworkStateChanged;

        /// <summary>
        /// Starts as Offline, the enum's default, so a first SetState(Offline) raises nothing.
        /// </summary>
        public static Status CurrentState { get; private set; }

        public static void SetState(Status status)
        {
            if (status == CurrentState)
            {
                return;
            }
            CurrentState = status;
            if (NetworkStateChanged != null)
            {
                NetworkStateChanged(status);
            }
        }
    }
}
