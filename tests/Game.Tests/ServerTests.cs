using System;

namespace Game.Tests
{
    /// <summary>
    /// Tests against the server stand-in, started in-process on a free loopback port for each test;
    /// the game finds it through GAME_SERVER_URL.
    /// </summary>
    public abstract class ServerTests : IDisposable
    {
        protected readonly GameServer.Server m_server = new GameServer.Server(GameServer.Server.FreePort());

        protected ServerTests()
        {
            m_server.Start();
            Environment.SetEnvironmentVariable("GAME_SERVER_URL", m_server.Url);
        }

        public virtual void Dispose()
        {
            m_server.Dispose();
            Environment.SetEnvironmentVariable("GAME_SERVER_URL", null);
            DKCTime.SyncServerTime(DateTime.UtcNow);
        }

        /// <summary>Starts the game (or goes on with run) and lets it sign in.</summary>
        protected static GameRun Start(GameRun run = null)
        {
            run = run ?? new GameRun();
            run.Type("wait 0.5");
            return run;
        }
    }
}
