// Part of the PCubed backend client stand-in: the component that holds the backend's services.
using System;
using System.Collections.Generic;
using MelriLor.PCubed.Services;
using UnityEngine;

namespace MelriLor.PCubed
{
    public class PCubedManager : MonoBehaviour
    {
        private readonly List<object> m_services = new List<object>();

        public bool IsReady { get { return m_services.Count > 0; } }

        void Awake()
        {
            var timeService = new TimeService();
            m_services.Add(timeService);
            var userService = new UserService(timeService);
            m_services.Add(userService);
            m_services.Add(new MessagingService(userService));
            m_services.Add(new RemoteConfigService(this));
            m_services.Add(new ReceiptService(this));
            m_services.Add(new LimitedTimeEventService(userService));
            m_services.Add(new PublicUserStateService(userService));
            m_services.Add(new PrivateUserStateService());
            m_services.Add(new DeviceService(userService));
            CoreObjectManager.ServiceManager = this;
        }

        public T GetService<T>() where T : class
        {
            foreach (var service in m_services)
            {
                if (service is T typed)
                {
                    return typed;
                }
            }
            return null;
        }
    }
}
