using System.Linq;
using System.Reflection;
using MelriLor.Core.Storage;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class TutorialTests
    {
        static TutorialManager Tutorials { get { return App.Get<TutorialManager>(); } }
        static MissionManager Missions { get { return App.Get<MissionManager>(); } }

        static string Speech { get { return GameObject.Find("TutorialPopup").GetComponent<SmartText>().text; } }

        static bool Shown(string name) { return GameObject.Find(name) != null; }

        static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        [Fact]
        public void FirstTutorialSpeaksHighlightsTheRoomWaitsForItAndIsSaved()
        {
            var run = new GameRun();
            run.Type("wait 1");
            Assert.Equal("FirstRoom", Tutorials.ActiveTutorialID);
            Assert.Equal("Welcome to your dungeon!", Speech);
            run.Type("TutorialPopup OnInteraction");
            Assert.StartsWith("Rooms earn gold.", Speech);
            // A tap sooner than 0.6 seconds after a line shows is ignored.
            run.Type("TutorialPopup OnInteraction");
            Assert.StartsWith("Rooms earn gold.", Speech);
            Assert.False(Shown("TutorialDarkenator"));

            run.Type("wait 1", "TutorialPopup OnInteraction", "wait 1");
            Assert.True(Shown("TutorialDarkenator") && Shown("TutorialFinger"));
            Assert.DoesNotContain(run.Log, l => l.Contains("room_hit_area_0"));
            Assert.False(EnvironmentManager.Instance.ScrollRect.vertical);
            Assert.True(Tutorials.IsTutorialActive());

            run.Type("EnvironmentManager PurchaseRoom 0", "wait 1");
            Assert.False(Tutorials.IsTutorialActive());
            Assert.False(Shown("TutorialDarkenator") || Shown("TutorialFinger"));
            Assert.True(EnvironmentManager.Instance.ScrollRect.vertical);
            Assert.Contains("Tutorial Completed: FirstRoom", run.Log);
            // The popup closed after its outro, so the back key reaches the game: exit is offered.
            run.Type("key Escape", "wait 0.1");
            Assert.False(Shown("TutorialPopup"));
            Assert.Equal(PopupType.ExitConfirmation, App.SceneManager.CurrentPopupType);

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
            var run = new GameRun();
            run.Type("wait 1", "TutorialManager Skip");
            Assert.False(Tutorials.IsTutorialActive());
            Assert.True(Tutorials.IsTutorialFinished("FirstRoom"));
            // The popup closes with it, so the back key offers exit.
            run.Type("key Escape", "wait 0.1");
            Assert.False(Shown("TutorialPopup"));
            Assert.Equal(PopupType.ExitConfirmation, App.SceneManager.CurrentPopupType);
            using (run = run.Restart())
            {
                run.Type("wait 1");
                Assert.False(Tutorials.IsTutorialActive());
            }
        }

        [Fact]
        public void TutorialIsSkippedWhenItsSkipConditionsAlreadyHold()
        {
            using (var run = new GameRun())
            {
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
        public void ARoomRarityReachedAcrossTheLocationMovesTheMissionToItsNextStageAndIsSaved()
        {
            var run = new GameRun();
            var mission = Missions.Missions.First(m => m.Definition.ID == "CRYPT_RARITY");
            Profile.Instance.GetWallet(Currency.SoftCurrency).Add(1e7);
            EnvironmentManager.Context.MultiBuyValue = 10;
            run.Type("EnvironmentManager PurchaseRoom 0", "EnvironmentManager PurchaseRoom 1");
            Assert.Equal(0, mission.CurrentStageIndex);
            run.Type("EnvironmentManager PurchaseRoom 2", "wait 1");
            Assert.Equal(1, mission.CurrentStageIndex);
            Assert.Equal(2, mission.NextThreshold());
            Assert.Contains("Mission CRYPT_RARITY stage 1 of 3", run.Log);

            // Every room straight to Platinum passes Gold: the mission completes.
            EnvironmentManager.Context.MultiBuyValue = 40;
            run.Type("EnvironmentManager PurchaseRoom 0", "EnvironmentManager PurchaseRoom 1", "EnvironmentManager PurchaseRoom 2");
            Assert.True(mission.IsCompleted);
            run.Type("wait 1");
            using (run = run.Restart())
            {
                Assert.True(Missions.Missions.First(m => m.Definition.ID == "CRYPT_RARITY").IsCompleted);
            }
        }

        [Fact]
        public void EachRoomPurchaseCountsForTheRoomUpgradesMission()
        {
            using (var run = new GameRun())
            {
                Profile.Instance.GetWallet(Currency.SoftCurrency).Add(1e4);
                run.Type("EnvironmentManager PurchaseRoom 0", "EnvironmentManager PurchaseRoom 0", "EnvironmentManager PurchaseRoom 1");
                Assert.Equal(3, Missions.Missions.First(m => m.Definition.ID == "ROOM_UPGRADES").CurrentStageProgress());
            }
        }

        [Fact]
        public void MissionStagesCountFromTheTotalStopAtTheLastAndTypesAreAskedForTogether()
        {
            using (new GameRun())
            {
                var found = Missions.GetMissions((uint)(MissionDefinition.Type.UpgradeAnyRoom | MissionDefinition.Type.ReachLocationLevel));
                Assert.Equal(new[] { "UNLOCK_CATACOMBS", "ROOM_UPGRADES" }, found.Select(m => m.Definition.ID));
                var rooms = found[1];
                Missions.UpgradeMission(rooms, 9);
                Assert.Equal(0, rooms.CurrentStageIndex);
                Missions.UpgradeMission(rooms, 1);
                Assert.Equal(1, rooms.CurrentStageIndex);
                Assert.Equal(50, rooms.NextThreshold());
                Missions.UpgradeMission(rooms, 500);
                Missions.UpgradeMission(rooms, 500);
                Assert.True(rooms.IsCompleted);
                Assert.Equal(510, rooms.CurrentStageProgress());
                Missions.ResetMission(rooms);
                Assert.Equal(0, rooms.CurrentStageIndex);
            }
        }

        [Fact]
        public void ATutorialThatDoesNotSaveFinishesForNowAndWithoutSkipConditionsIsNeverSkipped()
        {
            var tutorial = new DataTutorial(new TutorialData { TutorialID = "Intro", SaveWhenCompleted = false });
            tutorial.Initialise();
            Assert.False(tutorial.CheckSkipConditions());
            Assert.True(tutorial.CheckStartConditions());
            tutorial.StartTutorial();
            Assert.Equal(TutorialStates.FinishedForNow, tutorial.CurrentState);
            Assert.False(tutorial.CheckStartConditions());
            Assert.Equal("NUF.Intro", tutorial.ProfileKey);
        }

        [Fact]
        public void DebugMenuShowsAndHidesItsTabsWhichListAndChangeMissionsAndTutorials()
        {
            using (var run = new GameRun())
            {
                run.Type("wait 1", "DebugMenuTrigger Toggle");
                var missionTab = GameObject.Find("DebugMissionScreen").GetComponent<DebugMissionScreen>();
                var nufTab = GameObject.Find("DebugNufScreen").GetComponent<DebugMenuTab>();
                var missionList = Field<Dropdown>(missionTab, "m_editMissionDropdown");
                Assert.Equal(Missions.Missions.Select(m => m.Definition.ID), missionList.options.Select(o => o.text));
                Assert.Equal("FirstRoom", Field<Text>(nufTab, "m_currentNUFStep").text);
                Assert.Equal("<color='red'>FirstRoom</color>", Field<Dropdown>(nufTab, "m_tutorialDropDown").options.Single().text);

                run.Type("DebugMissionScreen UpgradeMission");
                Assert.Equal(1, Missions.Missions[0].CurrentStageIndex);
                Assert.Equal("1 / 3", Field<Text>(missionTab, "m_editMissionStars").text);
                run.Type("DebugMissionScreen CompleteAllMissions");
                Assert.True(Missions.Missions.All(m => m.IsCompleted));
                run.Type("DebugMissionScreen ResetAllMissions");
                Assert.Equal("0 / 3", Field<Text>(missionTab, "m_editMissionStars").text);

                run.Type("DebugNufScreen SkipCurrentNUF");
                Assert.True(Tutorials.IsTutorialFinished("FirstRoom"));
                Assert.Equal("<color='green'>YES</color>", Field<Text>(nufTab, "m_compeltedText").text);
                run.Type("DebugNufScreen ResetCurrentNUF", "wait 1");
                Assert.Equal("FirstRoom", Tutorials.ActiveTutorialID);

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
                Assert.True(new[] { "DebugOfferScreen", "DebugInboxScreen", "DebugMatchMakingItem", "DebugMenuOverlay" }.All(Shown));
                Assert.Equal("Complete", Field<Text>(GameObject.Find("DebugLoadScreenInfo").GetComponent<DebugLoadScreenInfo>(), "m_stepText").text);
                var stats = GameObject.Find("DebugStatsScreen").GetComponent<DebugStatsScreen>();
                run.Type("DebugStatsScreen ShowPurchasesButtonPressed");
                Assert.True(Field<GameObject>(stats, "m_purchasesToShowContainer").activeSelf);

                var traps = GameObject.Find("DebugTrapsScreen").GetComponent<DebugTrapsScreen>();
                Assert.Equal("No", Field<Text>(traps, "m_ownedText").text);
                run.Type("DebugTrapsScreen BuyTrap");
                Assert.Equal("Yes", Field<Text>(traps, "m_ownedText").text);
            }
        }

        [Fact]
        public void TheDebugTabsShowTheirLabelsAndLists()
        {
            using (var run = new GameRun())
            {
                run.Type("wait 1", "DebugMenuTrigger Toggle");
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
                run.Type("wait 1", "TutorialPopup OnInteraction", "wait 1", "TutorialPopup OnInteraction", "wait 1");
                Assert.True(Shown("TutorialDarkenator") && Shown("Hole"));
                Assert.False(Shown("Hole2"));
            }
        }
    }
}
