// Stand-in for the device's push notification service (the native plugin behind
// PushNotificationsComponent): registration succeeds, and the device token made here is sent to
// the object that asked, as the plugin's message.
using System;
using UnityEngine;

namespace MelriLor.Notifications
{
    public static class PushNotifications
    {
        public static void Register(string callbackObject, string registeredMessage)
        {
            string token = Guid.NewGuid().ToString("N");
            Debug.Log("PushNotifications: device registered");
            GameObject.Find(callbackObject).SendMessage(registeredMessage, token);
        }
    }
}
