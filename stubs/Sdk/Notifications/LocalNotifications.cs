// Stand-in for the device's local notification service (the native plugin behind
// LocalNotificationsComponent): scheduling and cancelling go to the log; nothing is ever shown.
using System;
using UnityEngine;

namespace MelriLor.Notifications
{
    public static class LocalNotifications
    {
        public static void Schedule(string message, DateTime fireTimeUtc)
        {
            Debug.Log("LocalNotifications: scheduled for " + fireTimeUtc.ToString("u") + ": " + message);
        }

        public static void CancelAll()
        {
            Debug.Log("LocalNotifications: all cancelled");
        }
    }
}
