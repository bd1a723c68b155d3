using MelriLor.Notifications;
using MelriLor.Notifications.Component;
using UnityEngine;

/// <summary>
/// The game's notifications: registers the device for push notifications at start, and on refresh
/// replaces the scheduled local notifications with the reminder to come back.
/// </summary>
public class NotificationsManager : MonoBehaviour, IInitialised
{
    [SerializeField]
    private string m_reminderMessage;

    [SerializeField]
    private double m_reminderDelayHours;

    public void Initialise()
    {
        var pushNotifications = PushNotificationsComponent.Instance;
        pushNotifications.DeviceRegistered += OnDeviceRegistered;
        PushNotifications.Register(pushNotifications.gameObject.name, PushNotificationsComponent.DeviceRegisteredMessage);
    }

    private void OnDeviceRegistered(string pushToken)
    {
        DKCLog.Log("Notifications | Registered for push notifications: " + pushToken);
    }

    /// <summary>
    /// Cancels every scheduled local notification, then schedules the reminder, due after its
    /// delay from now.
    /// </summary>
    public void RefreshNotifications()
    {
        LocalNotifications.CancelAll();
        LocalNotifications.Schedule(m_reminderMessage, DKCTime.UtcNow.AddHours(m_reminderDelayHours));
    }
}
