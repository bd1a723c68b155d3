// Part of the PCubed backend client stand-in: tells the server stand-in which device the logged-in
// player uses (platform, app version, language).
using System.Collections.Generic;
using UnityEngine;

namespace MelriLor.PCubed.Services
{
    public class DeviceService
    {
        private readonly UserService m_userService;

        internal DeviceService(UserService userService)
        {
            m_userService = userService;
        }

        public AsyncPCubedOperation<bool> RegisterDeviceInformation()
        {
            var device = new Dictionary<string, object>
            {
                { "platform", Application.platform.ToString() },
                { "app_version", Application.version },
                { "language", Application.systemLanguage.ToString() }
            };
            Error error;
            var answer = Backend.Post("device/register", device, m_userService.SessionId, out error);
            return new AsyncPCubedOperation<bool>(answer != null, error, answer);
        }
    }
}
