using System.Reflection;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The game's events reaching Tracking, which sends them through Analytics to its providers.
    /// </summary>
    public sealed class TrackingTests : ServerTests
    {
        [Fact]
        public void XpAndAnAuditsStartAndEndReachTrackingAndGoOutThroughAnalytics()
        {
            // Tracking subscribes to the game's events once a process, and the tests all run in one.
            typeof(Tracking).GetField("s_initialized", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            AnalyticsTests.ForgetTrackingStorageCache();
            using (var run = Start())
            {
                run.Type("TutorialManager Skip", "PlayerLevel AddXP 250");
                Assert.Contains(run.Log, l => l.StartsWith("Analytics event Progress ProgressionType=PlayerLevel ProgressionSubType=PlayerLevel ProgressAchieved=2 "));

                Profile.Instance.GetWallet(Currency.SoftCurrency).Add(2000, EconomyTracking.Context.None);
                run.Type("EnvironmentManager PurchaseRoom 0", "EnvironmentManager PurchaseRoom 1", "AuditManager StartAudit 0", "wait 8");
                Assert.Contains(run.Log, l => l.StartsWith("Analytics event LevelStart RaidType=Audit WorldIndex=0 LevelIndex=1 "));
                Assert.Contains(run.Log, l => l.StartsWith("AppsFlyer event LevelEnd {RaidType=Audit, WorldIndex=0, LevelIndex=1, ") && l.Contains(" Looters=2, ") && l.Contains(" Result=0, "));
            }
        }

        [Fact]
        public void SessionsSendTheirEventsAndAProfileSaveKeepsTheCountWhenTheProcessEndsWithoutQuitting()
        {
            AnalyticsTests.ForgetTrackingStorageCache();
            var first = new GameRun();
            // What the exit prompt's Confirm does before it ends the process.
            first.Type("Profile SaveAll", "wait 0.1");
            AnalyticsTests.ForgetTrackingStorageCache();
            using (var run = new GameRun(first.SaveFolder))
            {
                Assert.Equal(2, TrackingStorage.GetInt(TrackingStorage.OverallValue.Sessions));
                run.Type("quit");
                Assert.Contains("Analytics event SessionStart Coldboot=True", run.Log);
                Assert.Contains(run.Log, l => l.StartsWith("Analytics event SessionEnd ") && l.Contains(" OvSessions=2 "));
            }
        }
    }
}
