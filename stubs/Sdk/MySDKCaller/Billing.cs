// Stand-in for the MySDKCaller SDK's billing account: nobody is logged in to it, so there is no
// logout button; more games and logout go to the log.
using UnityEngine;

namespace MySDKCaller
{
    public sealed class Billing
    {
        private static readonly Billing s_instance = new Billing();

        private bool m_loggedIn;

        public static Billing Instance
        {
            get { return s_instance; }
        }

        public bool IsShowLogoutButton()
        {
            return m_loggedIn;
        }

        public void ShowMoreGames()
        {
            Debug.Log("MySDKCaller: more games");
        }

        public void DoLogout()
        {
            m_loggedIn = false;
            Debug.Log("MySDKCaller: logged out");
        }
    }
}
