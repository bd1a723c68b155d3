using System;

namespace AppServer
{
    /// <summary>
    /// Where the game server is: the GAME_SERVER_URL setting, by default the server stand-in on
    /// this machine.
    /// </summary>
    public class ConnectionConfig
    {
        public const string DefaultServerURL = "http://127.0.0.1:8470";

        public ConnectionConfig(string serverURL)
        {
            ServerURL = serverURL;
        }

        public string ServerURL { get; private set; }

        public static ConnectionConfig FromSettings()
        {
            return new ConnectionConfig(Environment.GetEnvironmentVariable("GAME_SERVER_URL") ?? DefaultServerURL);
        }
    }
}
