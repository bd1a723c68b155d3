/*
 * Runs the game against a local server reached through m_server from the ServerTests base class.
 * It checks login, the debug display, failure handling, clock sync, remote settings, refresh
 * timing, leaderboard marks and security flags. Each test configures m_server first (clock offset,
 * remote config, players), then calls Start. A new GameRun over the same SaveFolder acts as a
 * later process start. DKCTime's synced clock outlives a run, so tests that move it sync it back
 * to device time afterwards.
 */
using System;
using System.Linq;
using System.Threading;
using AppServer;
using MelriLor.Core.Storage;
using UnityEngine;
using VALVANIA.Online;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The game against the server stand-in, started in-process on a free loopback port.
    /// </summary>
    public sealed class OnlineTests : ServerTests
    {
        /// <summary>
        /// Polls at most 30 times at 0.1 s of game time, about 3 s in all. It returns quietly if
        /// the operation is still running, so callers must assert IsDone or the data themselves.
        /// </summary>
        static void WaitFor(GameRun run, BasicAsyncOperation operation)
        {
            for (int i = 0; i < 30 && !operation.IsDone; i++) run.Type("wait 0.1");
        }

        [Fact]
        public void FirstStartCreatesAnAnonymousUserAndTheNextStartReusesIt()
        {
            // There is no using here because the run is replaced by the restart below.
            var run = Start();
            Assert.Contains(run.Log, line => line.EndsWith("Logged in with user 1000"));
            // The id is read back from storage, and the stored PCubedUser dictionary records its
            // type as "guid".
            Assert.Equal(1000, PCubedLoginRequest.LoadPCubedId());
            Assert.Equal("guid", (string)KeyValueStorage.GrabDictionary("PCubedUser")["type"]);
            Assert.Equal(OnlineServiceManager.OnlineState.Online, App.OnlineServiceManager.State);
            // The second start over the same save logs in as user 1000 again instead of creating a
            // new user.
            using (run = Start(run.Restart()))
            {
                Assert.Contains(run.Log, line => line.EndsWith("Logged in with user 1000"));
                Assert.Equal(1000, App.OnlineServiceManager.GetPCubedService<MelriLor.PCubed.Services.UserService>().CurrentUser.PCubedID);
            }
        }

        [Fact]
        public void TheDebugMenuShowsThePlayersOnlineIdAndState()
        {
            using (var run = Start())
            {
                run.Type("DebugMenuTrigger Toggle", "wait 0.1");
                Assert.Equal("1000", GameObject.Find("DebugPCubedID").GetComponent<UnityEngine.UI.Text>().text);
                string state = GameObject.Find("OnlineStateDisplay").GetComponent<UnityEngine.UI.Text>().text;
                // Only the start and end of the state text are checked; the full text is passed as
                // the failure message.
                Assert.True(state.StartsWith("Internet: True\nPCubed: True") && state.EndsWith("PCubedID: 1000"), state);
            }
        }

        [Fact]
        public void AServerThatIsDownGivesAnErrorResultAndTheGameGoesOn()
        {
            using (var run = Start())
            {
                // Disposing the server mid-run makes the next request fail.
                m_server.Dispose();
                var operation = App.OnlineServiceManager.GetService<EventService>().GetDailyLoginData();
                WaitFor(run, operation);
                Assert.True(operation.IsDone);
                Assert.False(operation.IsSuccessful);
                // A failed operation still carries a Data object with default values, so
                // IsNewCalendar can be read without a null check.
                Assert.Equal(Error.UnknownError, operation.Status.Error);
                Assert.False(operation.Data.IsNewCalendar);
                Assert.False(App.OnlineServiceManager.IsDedicatedServerConnected());
                // Advancing game time and waiting shows that loading still reaches Complete
                // without the server.
                run.Type("UpdatableManager AddTime 60", "wait 1");
                Assert.Equal(App.LoadStep.Complete, App.CurrentLoadStep);
            }
        }

        [Fact]
        public void TheGameClockFollowsTheServerOnceSynced()
        {
            // The offset is set before Start, so the first sync sees the server three hours ahead.
            m_server.ClockOffset = TimeSpan.FromHours(3);
            using (var run = Start())
            {
                Assert.True(DKCTime.ShouldTrustServerTime());
                // Allows one minute either side of the 180-minute offset.
                Assert.InRange((DKCTime.UtcNow - DateTime.UtcNow).TotalMinutes, 179, 181);
            }
            // Puts the shared clock back on device time for later tests.
            DKCTime.SyncServerTime(DateTime.UtcNow);
        }

        /// <summary>Starts again as a new process does, its clock the device's until it syncs.</summary>
        GameRun Restart(GameRun run, int serverHoursAhead)
        {
            run.Dispose();
            // Syncing to device time before the new run makes it start on the device clock, as a
            // fresh process does until it syncs.
            DKCTime.SyncServerTime(DateTime.UtcNow);
            m_server.ClockOffset = TimeSpan.FromHours(serverHoursAhead);
            return Start(new GameRun(run.SaveFolder));
        }

        [Fact]
        public void TimeAwayIsPaidByTheServerClockAndAClockTurnedBackIsFlagged()
        {
            m_server.ClockOffset = TimeSpan.FromHours(3);
            var run = Start();
            run.Type("EnvironmentManager PurchaseRoom 0");
            // The restart puts the server an hour further ahead, so time away is paid by the
            // server clock, and the security score stays 0.
            run = Restart(run, 4);
            Assert.Contains(run.Log, l => l.StartsWith("Rooms earned ") && l.Contains(" in 360"));
            Assert.Equal(0, App.Get<SecurityScoreManager>().SecurityScore);
            // With offset 0 the server clock is now behind the time saved by the last run, and
            // this turned-back clock sets SuspiciousSoftCurrency.
            using (run = Restart(run, 0))
            {
                Assert.Equal((int)SecurityScoreManager.CheaterFlag.SuspiciousSoftCurrency, App.Get<SecurityScoreManager>().SecurityScore);
            }
        }

        [Fact]
        public void RemoteSettingsFromTheBackendReplaceTheShippedOnes()
        {
            // The remote config is stored before Start, so the first load reads it. The JSON's two
            // Android flags show up as IsSavingProfileBackup and IsReportingProfileLossEnabled.
            m_server.SetRemoteConfig(12, "RemoteSettings", "{\"m_androidSettings\": {\"m_saveProfileBackup\": false, \"m_submitProfileLoss\": true}}");
            using (var run = Start())
            {
                var settings = App.Get<RemoteSettingsManager>().RemoteSettings.Settings;
                Assert.False(settings.IsSavingProfileBackup);
                Assert.True(settings.IsReportingProfileLossEnabled);
                Assert.Contains("RemoteConfigLoading | RemoteSettings from remote config", run.Log);
            }
        }

        [Fact]
        public void AOneOffRefreshDelayBringsOnlyTheNextRefreshForward()
        {
            using (var run = Start())
            {
                var refresher = App.OnlineServiceManager.Refresher;
                // A first refresh already happened during Start, so LastRefreshTime is not the
                // default.
                DateTime first = refresher.LastRefreshTime;
                Assert.NotEqual(default(DateTime), first);
                // A one-off delay of 1 s. After 0.5 s of game time nothing has refreshed; after
                // 1.1 s of real time the next update refreshes. A further 1.1 s brings no refresh,
                // because the short delay applied only once.
                refresher.SetRefreshDelay(1);
                run.Type("wait 0.5");
                Assert.Equal(first, refresher.LastRefreshTime);
                Thread.Sleep(1100);
                run.Type("wait 0.5");
                DateTime second = refresher.LastRefreshTime;
                Assert.True(second > first);
                Thread.Sleep(1100);
                run.Type("wait 0.5");
                Assert.Equal(second, refresher.LastRefreshTime);
            }
        }

        [Fact]
        public void ASubscribersLeaderboardEntryComesBackMarked()
        {
            // Two players are added to the server, and only the first is marked sub true.
            long subscriber = m_server.AddPlayer("Investor", "{\"sub\": true, \"def_pow\": 100, \"mon\": [{\"id\": \"imp\"}]}");
            m_server.AddPlayer("Regular", "{\"sub\": false, \"def_pow\": 100, \"mon\": [{\"id\": \"imp\"}]}");
            using (var run = Start())
            {
                var opponents = App.OnlineServiceManager.GetService<EventService>().GetOpponents(1, 0, 100);
                WaitFor(run, opponents);
                // Three matches come back, and only the player added with sub true is marked as a
                // subscriber.
                Assert.Equal(3, opponents.Data.Matches.Count);
                Assert.Equal(new[] { subscriber }, opponents.Data.Matches.Where(m => m.IsSubscriber).Select(m => m.id));
            }
        }

        [Fact]
        public void APremiumBalanceOverTheThresholdFlagsThePlayerAndSendsTheirStatsAndDevice()
        {
            using (var run = Start())
            {
                // Adding 100001 premium currency in one go passes the threshold, and the security
                // score then holds just the SuspiciousPremiumCurrency flag.
                Profile.Instance.GetWallet(Currency.PremiumCurrency).Add(100001, EconomyTracking.Context.Courier);
                var security = App.Get<SecurityScoreManager>();
                Assert.Equal((int)SecurityScoreManager.CheaterFlag.SuspiciousPremiumCurrency, security.SecurityScore);

                var info = App.OnlineServiceManager.GetService<EventService>().GetUserInfo("1000", false);
                WaitFor(run, info);
                // The player's public_state value has 8 comma-separated fields, and the device
                // entry records the Android platform.
                Assert.Equal(8, info.Data.KeysToValues["public_state:1000"].Split(',').Length);
                Assert.Contains("\"platform\":\"Android\"", info.Data.KeysToValues["device:1000"]);
            }
        }
    }
}
