// Stand-in for the Google Play Games plugin: the platform activates, but sign-in never succeeds,
// so the player stays signed out.
using System;
using GooglePlayGames.BasicApi;

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        private static PlayGamesPlatform s_instance;
        private PlayGamesClientConfiguration m_configuration;

        public static PlayGamesPlatform Instance
        {
            get { return s_instance ?? (s_instance = new PlayGamesPlatform()); }
        }

        public static void InitializeInstance(PlayGamesClientConfiguration configuration)
        {
            Instance.m_configuration = configuration;
        }

        public static PlayGamesPlatform Activate()
        {
            return Instance;
        }

        public void Authenticate(Action<bool> callback, bool silent)
        {
            callback?.Invoke(false);
        }

        public bool IsAuthenticated()
        {
            return false;
        }
    }
}
