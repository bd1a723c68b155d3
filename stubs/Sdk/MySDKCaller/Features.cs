// Stand-in for the MySDKCaller SDK's features (login listeners, store-channel screens). There is no
// SDK login here, so the listeners it keeps are never called; the China Telecom disclaimer and the
// more-games button belong to channels this build is not on, so neither is shown.
using System.Collections.Generic;

namespace MySDKCaller
{
    public sealed class Features
    {
        private static readonly Features s_instance = new Features();

        private readonly List<KeyValuePair<string, string>> m_loginListeners = new List<KeyValuePair<string, string>>();

        public static Features Instance
        {
            get { return s_instance; }
        }

        public void ClearLoginListeners()
        {
            m_loginListeners.Clear();
        }

        /// <summary>
        /// The SDK would send the login result to this method of the named GameObject.
        /// </summary>
        public void LoginAddCallback(string gameObjectName, string methodName)
        {
            m_loginListeners.Add(new KeyValuePair<string, string>(gameObjectName, methodName));
        }

        public bool IsTelecomDisclaimerVisible()
        {
            return false;
        }

        public bool IsMoreGamesButtonVisible()
        {
            return false;
        }
    }
}
