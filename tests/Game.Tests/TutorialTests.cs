/*
 * Drives the FirstRoom tutorial, its skip paths, the mission count for room purchases and the
 * debug menu's tabs through GameRun commands. State is read back from TutorialManager,
 * MissionManager and named scene objects. The tutorial shows speech lines in TutorialPopup that
 * taps advance, then a highlight step with darkenator, finger and hole that waits for room 0 to be
 * bought. Completing or skipping it is saved, so after a restart, or when its skip condition
 * already holds, it stays finished.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class TutorialTests
    {
        static TutorialManager Tutorials { get { return App.Get<TutorialManager>(); } }
        static MissionManager Missions { get { return App.Get<MissionManager>(); } }

        /// <summary>
        /// Reads the tutorial popup's SmartText; Find returns null once the popup is gone, so this
        /// only works while it shows.
        /// </summary>
        static string Speech { get { return GameObject.Find("TutorialPopup").GetComponent<SmartText>().text; } }

        static bool Shown(string name) { return GameObject.Find(name) != null; }

        [Fact]
        public void FirstTutorialSpeaksHighlightsTheRoomWaitsForItAndIsSaved()
        {
            var run = new GameRun();
            // After a second the first tutorial is running and shows its opening line.
            run.Type("wait 1");
            Assert.Equal("FirstRoom", Tutorials.ActiveTutorialID);
            Assert.Equal("Welcome to your dungeon!", Speech);
            run.Type("TutorialPopup OnInteraction");
            Assert.StartsWith("Rooms earn gold.", Speech);
            // A tap sooner than 0.6 seconds after a line shows is ignored.
            run.Type("TutorialPopup OnInteraction");
            Assert.StartsWith("Rooms earn gold.", Speech);
            Assert.False(Shown("TutorialDarkenator"));

            // Waiting past the tap delay lets the next tap through, which reaches the highlight
            // step.
            run.Type("wait 1", "TutorialPopup OnInteraction", "wait 1");
            Assert.True(Shown("TutorialDarkenator") && Shown("TutorialFinger"));
            // Nothing mentioning room_hit_area_0 may be logged, and vertical scrolling is locked
            // while the highlight waits.
            Assert.DoesNotContain(run.Log, l => l.Contains("room_hit_area_0"));
            Assert.False(EnvironmentManager.Instance.ScrollRect.vertical);
            Assert.True(Tutorials.IsTutorialActive());

            // Buying room 0 is what the highlight waits for; it ends the tutorial, removes the
            // overlay and unlocks scrolling.
            run.Type("EnvironmentManager PurchaseRoom 0", "wait 1");
            Assert.False(Tutorials.IsTutorialActive());
            Assert.False(Shown("TutorialDarkenator") || Shown("TutorialFinger"));
            Assert.True(EnvironmentManager.Instance.ScrollRect.vertical);
            Assert.Contains("Tutorial Completed: FirstRoom", run.Log);
            // The popup closed after its outro, so the back key reaches the game: exit is offered.
            run.Type("key Escape", "wait 0.1");
            Assert.False(Shown("TutorialPopup"));
            Assert.Equal(PopupType.ExitConfirmation, App.SceneManager.CurrentPopupType);

            // The finished state is read back from the save, so the tutorial does not start again.
            using (run = run.Restart())
            {
                run.Type("wait 1");
                Assert.True(Tutorials.IsTutorialFinished("FirstRoom"));
                Assert.False(Tutorials.IsTutorialActive());
            }
        }

        [Fact]
        public void SkipCompletesTheRunningTutorialAtOnce()
        {
            using (var run = new GameRun())
            {
                // Skip marks FirstRoom finished immediately, without its lines or highlight.
                run.Type("wait 1", "TutorialManager Skip");
                Assert.False(Tutorials.IsTutorialActive());
                Assert.True(Tutorials.IsTutorialFinished("FirstRoom"));
                // The popup closes with it, so the back key offers exit.
                run.Type("key Escape", "wait 0.1");
                Assert.False(Shown("TutorialPopup"));
                Assert.Equal(PopupType.ExitConfirmation, App.SceneManager.CurrentPopupType);
            }
        }

        [Fact]
        public void TutorialIsSkippedWhenItsSkipConditionsAlreadyHold()
        {
            using (var run = new GameRun())
            {
                // Room 0 is bought after the skip, and resetting clears the finished mark; because
                // the owned room already meets the skip condition, the next check logs the
                // tutorial as skipped and finishes it again.
                run.Type("wait 1", "TutorialManager Skip", "EnvironmentManager PurchaseRoom 0");
                Tutorials.DebugResetAll();
                Assert.False(Tutorials.IsTutorialFinished("FirstRoom"));
                run.Type("wait 1");
                Assert.Contains("Tutorial skipped: FirstRoom", run.Log);
                Assert.False(Tutorials.IsTutorialActive());
                Assert.True(Tutorials.IsTutorialFinished("FirstRoom"));
            }
        }

        [Fact]
        public void EachRoomPurchaseCountsForTheRoomUpgradesMission()
        {
            using (var run = new GameRun())
            {
                // Enough gold for three purchases; buying room 0 twice and room 1 once counts 3
                // toward ROOM_UPGRADES.
                Profile.Instance.GetWallet(Currency.SoftCurrency).Add(1e4);
                run.Type("EnvironmentManager PurchaseRoom 0", "EnvironmentManager PurchaseRoom 0", "EnvironmentManager PurchaseRoom 1");
                Assert.Equal(3, Missions.Missions.First(m => m.Definition.ID == "ROOM_UPGRADES").CurrentStageProgress());
            }
        }

        [Fact]
        public void DebugMenuShowsAndHidesItsTabsWhichChangeMissionsAndTutorials()
        {
            using (var run = new GameRun())
            {
                // Upgrading moves the first mission to stage 1, completing all finishes every
                // mission, and resetting returns the first mission to stage 0.
                run.Type("wait 1", "DebugMenuTrigger Toggle", "DebugMissionScreen UpgradeMission");
                Assert.Equal(1, Missions.Missions[0].CurrentStageIndex);
                run.Type("DebugMissionScreen CompleteAllMissions");
                Assert.True(Missions.Missions.All(m => m.IsCompleted));
                run.Type("DebugMissionScreen ResetAllMissions");
                Assert.Equal(0, Missions.Missions[0].CurrentStageIndex);

                // The tutorial tab finishes FirstRoom, and resetting it lets FirstRoom start again
                // within a second.
                run.Type("DebugNufScreen SkipCurrentNUF");
                Assert.True(Tutorials.IsTutorialFinished("FirstRoom"));
                run.Type("DebugNufScreen ResetCurrentNUF", "wait 1");
                Assert.Equal("FirstRoom", Tutorials.ActiveTutorialID);

                // A second toggle hides both tabs.
                run.Type("DebugMenuTrigger Toggle");
                Assert.False(Shown("DebugMissionScreen") || Shown("DebugNufScreen"));
            }
        }

        [Fact]
        public void DebugMenuShowsItsOfferInboxStatsTrapsLoadAndMatchmakingParts()
        {
            using (var run = new GameRun())
            {
                run.Type("wait 1", "DebugMenuTrigger Toggle", "wait 0.1");
                // One toggle shows every panel, and the load screen info reports the Complete
                // step.
                Assert.True(new[] { "DebugOfferScreen", "DebugInboxScreen", "DebugStatsScreen", "DebugTrapsScreen", "DebugMatchMakingItem", "DebugMenuOverlay" }.All(Shown));
                Assert.Equal("Complete", GameRun.Text(GameObject.Find("DebugLoadScreenInfo"), "Step"));
            }
        }

        [Fact]
        public void TheDebugTabsShowTheirLabelsAndLists()
        {
            using (var run = new GameRun())
            {
                run.Type("wait 1", "DebugMenuTrigger Toggle");
                // The labels reflect a fresh profile: 0 / 3 mission stars, FirstRoom as the
                // current tutorial, no trap and no prestiges; the dropdown lists one option per
                // mission.
                System.Func<string, string> text = name => GameObject.Find(name).GetComponent<Text>().text;
                Assert.Equal("0 / 3", text("MissionStars"));
                Assert.Equal("FirstRoom", text("CurrentTutorial"));
                Assert.Equal("No", text("TrapOwned"));
                Assert.Equal("0", text("Prestiges"));
                Assert.Equal(Missions.Missions.Count, GameObject.Find("MissionDropdown").GetComponent<Dropdown>().options.Count);
            }
        }

        [Fact]
        public void TheRoomsHighlightShowsTheDarkenatorsHole()
        {
            using (var run = new GameRun())
            {
                // Two taps, each followed by a wait past the tap delay, reach the highlight step,
                // where Hole shows and Hole2 does not.
                run.Type("wait 1", "TutorialPopup OnInteraction", "wait 1", "TutorialPopup OnInteraction", "wait 1");
                Assert.True(Shown("TutorialDarkenator") && Shown("Hole"));
                Assert.False(Shown("Hole2"));
            }
        }
    }
}
