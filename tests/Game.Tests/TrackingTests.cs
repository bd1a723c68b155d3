using System;
using System.IO;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The game's events reaching Tracking, which sends them through Analytics to its providers. Tracking
    /// subscribes and counts once a process, so each start here is a process of its own.
    /// </summary>
    public class TrackingTests
    {
        [Fact]
        public void XpAndAnAuditReachAnalyticsAndTheExitPromptsSaveKeepsTheSessionAndCurrencyCounts()
        {
            string folder = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
            string log = GameRun.Play(folder, "wait 1", "TutorialManager Skip", "PlayerLevel AddXP 250", "EnvironmentManager PurchaseRoom 0", "UpdatableManager AddTime 3000",
                "EnvironmentManager PurchaseRoom 1", "AuditManager StartAudit 0", "wait 8", "RaidSummaryScreen OkayButtonPressed", "wait 0.5",
                "key Escape", "wait 0.1", "ExitConfirmationPopup Confirm", "wait 0.5");
            Assert.Contains("Analytics event Progress ProgressionType=PlayerLevel ProgressionSubType=PlayerLevel ProgressAchieved=2 ", log);
            Assert.Contains("Analytics event LevelStart RaidType=Audit WorldIndex=0 LevelIndex=1 ", log);
            Assert.Matches("AppsFlyer event LevelEnd {RaidType=Audit, WorldIndex=0, LevelIndex=1, .* Looters=2, .* Result=0, ", log);
            // AppsFlyer takes only the events it tracks; the process ended without quitting.
            Assert.DoesNotContain("AppsFlyer event funnel", log);
            Assert.DoesNotContain("SessionEnd", log);
            Assert.Matches("\"tr:ov:13:cs:sf\":\"[1-9]", File.ReadAllText(Path.Combine(folder, "PlayerPrefs.json")));

            log = GameRun.Play(folder, "quit");
            Assert.Contains("Analytics event SessionStart Coldboot=True", log);
            Assert.Matches("Analytics event SessionEnd .* OvSessions=2 ", log);
        }
    }
}
