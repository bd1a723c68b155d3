/*
 * Singleton component that turns push-notification registration callbacks into C# events. A device
 * token raises DeviceRegistered, and an error is first logged and then raises
 * DeviceRegistrationError. Its lifecycle methods are empty.
 */
namespace MelriLor.Notifications.Component
{
    using UnityEngine;    
    using MelriLor.Core;

    public class PushNotificationsComponent : SingletonBehaviour<PushNotificationsComponent>
    {
        /// <summary>
        /// These strings match the names of the two private handlers below, so renaming a handler
        /// breaks the match.
        /// </summary>
        internal const string DeviceRegisteredMessage = "OnPushNotificationsDeviceRegistered";
        internal const string DeviceRegistrationErrorMessage = "OnPushNotificationsDeviceRegistrationError";

        public event System.Action<string> DeviceRegistered;
        public event System.Action<string> DeviceRegistrationError;

        void Awake()
        {            
        }

        void Start()
        {            
        }

        void OnDestroy()
        {
        }


        private void OnPushNotificationsDeviceRegistered(string pushToken)
        {
            if (DeviceRegistered != null)
                DeviceRegistered(pushToken);
        }

        private void OnPushNotificationsDeviceRegistrationError(string error)
        {
            UnityEngine.Debug.Log("PUSH ERROR: " + error);
            if (DeviceRegistrationError != null)
                DeviceRegistrationError(error);
        }
    }
}
