// Part of the PCubed backend client stand-in: the platform sign-in services (Facebook, Google)
// that can renew a login token. None is registered here, so the player stays anonymous.
using System.Collections.Generic;

namespace MelriLor.PCubed.AppIntegration
{
    public class AuthServiceManager
    {
        private static AuthServiceManager s_instance;
        private readonly List<AuthService> m_services = new List<AuthService>();

        public static AuthServiceManager Instance
        {
            get { return s_instance ?? (s_instance = new AuthServiceManager()); }
        }

        public AuthService GetAuthService(string type)
        {
            return m_services.Find(service => service.AuthServiceName == type);
        }
    }
}
