using System.Collections.Generic;
using Clicker.Core;
using MelriLor.Core.Storage;
using Xunit;

namespace Game.Tests
{
    public class RoomTests
    {
        static double Gold { get { return Profile.Instance.GetWallet(Currency.SoftCurrency).Value; } }
        static CurrencyGeneratorManager Rooms { get { return App.Get<CurrencyGeneratorManager>(); } }

        [Fact]
        public void OwnedRoomsEarnWhileRunningAndForTheTimeAway()
        {
            var run = new GameRun();
            run.Type("wait 2");
            Assert.Equal(0, Gold);
            run.Type("EnvironmentManager PurchaseRoom 0", "wait 10");
            Assert.InRange(Gold, 9.8, 10.2);
            run.Dispose();
            KeyValueStorage.SetValue("App.LastSeen", DKCTime.UtcNowTimestamp - 100);
            KeyValueStorage.Flush();
            // The time away is measured on the real clock, so the start itself adds to it.
            var restart = System.Diagnostics.Stopwatch.StartNew();
            using (run = new GameRun(run.SaveFolder))
            {
                Assert.True(Rooms.IsGeneratorOwned(0, 0));
                Assert.InRange(Gold, 109.5, 110.5 + restart.Elapsed.TotalSeconds);
                Assert.Contains(run.Log, l => l.StartsWith("Rooms earned 100"));
            }
        }

        [Fact]
        public void BuyingSpendsGoldAndLevellingRaisesOutputAndRarity()
        {
            using (var run = new GameRun())
            {
                var rarities = new List<CurrencyGeneratorRarity>();
                Rooms.OnRoomRarityChanged += (room, from, to) => rarities.Add(to);
                run.Type("EnvironmentManager PurchaseRoom 0", "UpdatableManager AddTime 100");
                Assert.Equal(1, Rooms.CalculateTotalMultipliedOutputPerSecond(MultiplierTypes.AllOnline));

                double before = Gold;
                Assert.False(EnvironmentManager.Instance.PurchaseRoom(1));
                Assert.Equal(before, Gold);
                Assert.False(Rooms.IsGeneratorOwned(0, 1));

                EnvironmentManager.Context.MultiBuyValue = 9;
                Assert.True(EnvironmentManager.Instance.PurchaseRoom(0));
                // nine upgrades at 5, 5.5, 6.05, ... (10% dearer each)
                Assert.Equal(before - 67.8974, Gold, 3);
                var room = Rooms.GetGenerator(0, 0);
                Assert.Equal(10, room.Count);
                Assert.Equal(CurrencyGeneratorRarity.Silver, room.CurrentLevel.Rarity);
                Assert.Equal(new[] { CurrencyGeneratorRarity.Silver }, rarities);
                Assert.Equal(20, Rooms.CalculateTotalMultipliedOutputPerSecond(MultiplierTypes.AllOnline));
            }
        }

        [Fact]
        public void MovingLeftOrRightChangesTheLocationRoundAllOfThem()
        {
            using (var run = new GameRun())
            {
                int changes = 0;
                EnvironmentManager.Instance.OnEnvironmentIndexChanged += () => changes++;
                EnvironmentTransitionAnimator.Instance.TransitionLeft();
                Assert.True(EnvironmentTransitionAnimator.Instance.IsTransitioning);
                run.Type("wait 1.1");
                Assert.Equal(Rooms.MaxGeneratorGroups - 1, EnvironmentManager.CurrentEnvironmentIndex);
                Assert.Equal(Rooms.MaxGeneratorGroups - 1, EnvironmentManager.CurrencyGeneratorList.Index);
                EnvironmentTransitionAnimator.Instance.TransitionRight();
                run.Type("wait 1.1");
                Assert.Equal(0, EnvironmentManager.CurrentEnvironmentIndex);
                Assert.False(EnvironmentTransitionAnimator.Instance.IsTransitioning);

                run.Type("EnvironmentManager ChangeEnvironment -1");
                Assert.Equal(Rooms.MaxGeneratorGroups - 1, EnvironmentManager.CurrentEnvironmentIndex);
                Assert.Equal(3, changes);
            }
        }

        [Fact]
        public void ALocationsTrophyFollowsItsLowestRoomRarity()
        {
            using (var run = new GameRun())
            {
                var trophies = new TrophyCase();
                trophies.Initialise(Rooms.MaxGeneratorsPerGroup);
                var earned = new List<CurrencyGeneratorRarity>();
                Rooms.OnRoomRarityChanged += (room, from, to) => earned.Add(trophies.UpdateRoomProgress(room.Index, to));
                run.Type("EnvironmentManager PurchaseRoom 0", "UpdatableManager AddTime 100000");
                EnvironmentManager.Context.MultiBuyValue = 9;
                run.Type("EnvironmentManager PurchaseRoom 0");
                EnvironmentManager.Context.MultiBuyValue = 10;
                run.Type("EnvironmentManager PurchaseRoom 1");
                Assert.Equal(CurrencyGeneratorRarity.Bronze, trophies.GetLowestRarity());
                run.Type("EnvironmentManager PurchaseRoom 2");
                Assert.Equal(CurrencyGeneratorRarity.Silver, trophies.GetLowestRarity());
                Assert.Equal(new[] { CurrencyGeneratorRarity.Count, CurrencyGeneratorRarity.Count, CurrencyGeneratorRarity.Silver }, earned);
                // 20 + 200 + 2000 a second, times the Silver trophy's 1.5
                Assert.Equal(3330, Rooms.CalculateTotalMultipliedOutputPerSecond(MultiplierTypes.AllOnline), 6);
            }
        }

        [Fact]
        public void RoomsAndLocationsAreBoughtInOrder()
        {
            using (var run = new GameRun())
            {
                var locations = new List<int>();
                Rooms.OnGeneratorGroupPurchased += locations.Add;
                run.Type("UpdatableManager AddTime 1");
                Profile.Instance.GetWallet(Currency.SoftCurrency).Add(1e6);
                Assert.False(Rooms.PurchaseGenerator(Rooms.GetGenerator(0, 1), 1));
                Assert.False(Rooms.PurchaseGenerator(Rooms.GetGenerator(1, 0), 1));
                Assert.Equal(0, Rooms.GeneratorGroupsUnlocked);
                Assert.True(Rooms.PurchaseGenerator(Rooms.GetGenerator(0, 0), 1));
                Assert.True(Rooms.PurchaseGenerator(Rooms.GetGenerator(0, 0), 1));
                Assert.True(Rooms.PurchaseGenerator(Rooms.GetGenerator(1, 0), 1));
                Assert.False(Rooms.PurchaseGenerator(Rooms.GetGenerator(3, 0), 1));
                Assert.Equal(new[] { 0, 1 }, locations);
                Assert.Equal(2, Rooms.GeneratorGroupsUnlocked);
                Assert.Equal(3, Rooms.CalculateTotalRoomLevel());
                Assert.Equal(1e6 - 5 - 1e5, Gold);
            }
        }

        [Fact]
        public void MultipliersCountOnlyForTheirTypesAndTimeAndHeldRoomsEarnNothing()
        {
            using (var run = new GameRun())
            {
                run.Type("EnvironmentManager PurchaseRoom 0");
                double now = DKCTime.UtcNowTimestamp;
                var room = Rooms.GetGenerator(0, 0);
                room.ValueMultipliers.TimedMultipliers.Add(new CurrencyGeneratorMultiplier(3, now - 10, now + 100, MultiplierTypes.Spell | MultiplierTypes.OnlyOnline));
                Rooms.SpeedMultipliers.TimedMultipliers.Add(new CurrencyGeneratorMultiplier(2, now - 50, now - 20, MultiplierTypes.Wheel));
                Assert.Equal(3, Rooms.CalculateTotalMultipliedOutputPerSecond(MultiplierTypes.AllOnline));
                Assert.Equal(1, Rooms.CalculateTotalMultipliedOutputPerSecond(MultiplierTypes.AllOffline));

                // 100 s away: 30 of them under the wheel's x2 (offline), none under the online spell
                double before = Gold;
                Rooms.AddTime(100);
                Assert.Equal(before + 130, Gold, 1);
                Assert.Empty(Rooms.SpeedMultipliers.TimedMultipliers);

                room.IsActive = false;
                Assert.Equal(0, Rooms.CalculateTotalMultipliedOutputPerSecond(MultiplierTypes.AllOnline));
            }
        }

        [Fact]
        public void CountsAreKeptAcrossARestartAndPrestigeSellsEveryRoom()
        {
            var run = new GameRun();
            run.Type("EnvironmentManager PurchaseRoom 0");
            Profile.Instance.GetWallet(Currency.SoftCurrency).Add(1000);
            EnvironmentManager.Context.MultiBuyValue = 10;
            run.Type("EnvironmentManager PurchaseRoom 0");
            using (run = run.Restart())
            {
                var room = Rooms.GetGenerator(0, 0);
                Assert.Equal(11, room.Count);
                Assert.Equal(CurrencyGeneratorRarity.Silver, room.CurrentLevel.Rarity);
                int[][] levels;
                Rooms.SaveUserState(out levels);
                Assert.Equal(new[] { 11, 0, 0 }, levels[0]);

                var counts = new List<int>();
                room.OnCountChanged += (from, to) => counts.Add(to);
                Rooms.OnPrestige();
                Assert.Equal(new[] { 0 }, counts);
                Assert.Equal(0, Rooms.GeneratorsUnlocked);
                Assert.Equal("LVL000", room.CurrentLevel.ID);
            }
        }

        [Fact]
        public void TheDebugStatsTabCountsTheRoomPurchasesAndTheHighestRoomAndLocation()
        {
            using (var run = new GameRun())
            {
                run.Type("EnvironmentManager PurchaseRoom 0", "UpdatableManager AddTime 20000", "EnvironmentManager PurchaseRoom 1",
                    "EnvironmentManager PurchaseRoom 0", "UpdatableManager AddTime 20000", "EnvironmentManager ChangeEnvironment 1", "wait 1", "EnvironmentManager PurchaseRoom 0", "DebugMenuTrigger Toggle");
                System.Func<string, string> text = name => UnityEngine.GameObject.Find(name).GetComponent<UnityEngine.UI.Text>().text;
                Assert.Equal(new[] { "4", "1", "1" }, new[] { text("RoomUpgrades"), text("HighestRoom"), text("HighestEnvironment") });
            }
        }
    }
}
