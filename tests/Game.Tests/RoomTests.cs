/*
 * Covers room buying and earnings in a fresh GameRun with no ServerTests base: owned rooms pay
 * gold over time, purchases must follow location and room order and cost more per level, levels
 * raise output and rarity, and the debug stats tab reports the totals. Gold and Rooms are read
 * fresh from the profile and the app on every use, so each check sees the live state after the
 * typed commands.
 */
using System.Collections.Generic;
using Clicker.Core;
using Xunit;

namespace Game.Tests
{
    public class RoomTests
    {
        /// <summary>
        /// Gold is read on every access, so assertions see the balance after the latest typed
        /// command.
        /// </summary>
        static double Gold { get { return Profile.Instance.GetWallet(Currency.SoftCurrency).Value; } }
        static CurrencyGeneratorManager Rooms { get { return App.Get<CurrencyGeneratorManager>(); } }

        [Fact]
        public void OwnedRoomsEarnWhileRunning()
        {
            // No room is owned at first, so two seconds pass with no gold.
            using (var run = new GameRun())
            {
                run.Type("wait 2");
                Assert.Equal(0, Gold);
                run.Type("EnvironmentManager PurchaseRoom 0", "wait 10");
                // After one room is bought, ten seconds at 1 gold per second give about 10, within
                // the range allowed for frame timing.
                Assert.InRange(Gold, 9.8, 10.2);
            }
        }

        [Fact]
        public void BuyingSpendsGoldAndLevellingRaisesOutputAndRarity()
        {
            using (var run = new GameRun())
            {
                var rarities = new List<CurrencyGeneratorRarity>();
                // The handler records only the rarity each room changes to, in the order the
                // changes happen.
                Rooms.OnRoomRarityChanged += (room, from, to) => rarities.Add(to);
                // One owned room at 1 gold per second for 100 seconds of added time gives the gold
                // for the upgrades below.
                run.Type("EnvironmentManager PurchaseRoom 0", "UpdatableManager AddTime 100");
                Assert.Equal(1, Rooms.CalculateTotalMultipliedOutputPerSecond(MultiplierTypes.AllOnline));

                double before = Gold;
                // Room 1 cannot be bought at this point, and the failed call leaves gold untouched
                // and the room unowned.
                Assert.False(EnvironmentManager.Instance.PurchaseRoom(1));
                Assert.Equal(before, Gold);
                Assert.False(Rooms.IsGeneratorOwned(0, 1));

                EnvironmentManager.Context.MultiBuyValue = 9;
                Assert.True(EnvironmentManager.Instance.PurchaseRoom(0));
                // nine upgrades at 5, 5.5, 6.05, ... (10% dearer each)
                Assert.Equal(before - 67.8974, Gold, 3);
                var room = Rooms.GetGenerator(0, 0);
                Assert.Equal(10, room.Count);
                // At count 10 the room becomes Silver, and the rarity event fires exactly once for
                // that change.
                Assert.Equal(CurrencyGeneratorRarity.Silver, room.CurrentLevel.Rarity);
                Assert.Equal(new[] { CurrencyGeneratorRarity.Silver }, rarities);
                Assert.Equal(20, Rooms.CalculateTotalMultipliedOutputPerSecond(MultiplierTypes.AllOnline));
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
                // A second room before the first, or a new location before any room, is refused.
                Assert.False(Rooms.PurchaseGenerator(Rooms.GetGenerator(0, 1), 1));
                Assert.False(Rooms.PurchaseGenerator(Rooms.GetGenerator(1, 0), 1));
                Assert.Equal(0, Rooms.GeneratorGroupsUnlocked);
                Assert.True(Rooms.PurchaseGenerator(Rooms.GetGenerator(0, 0), 1));
                Assert.True(Rooms.PurchaseGenerator(Rooms.GetGenerator(0, 0), 1));
                Assert.True(Rooms.PurchaseGenerator(Rooms.GetGenerator(1, 0), 1));
                // Location 3 is refused while location 2 is unbought; only locations 0 and 1 raise
                // the group-purchased event.
                Assert.False(Rooms.PurchaseGenerator(Rooms.GetGenerator(3, 0), 1));
                Assert.Equal(new[] { 0, 1 }, locations);
                Assert.Equal(2, Rooms.GeneratorGroupsUnlocked);
                Assert.Equal(3, Rooms.CalculateTotalRoomLevel());
                // The three purchases cost only 5 plus 1e5 in total, so the first room level took
                // no gold.
                Assert.Equal(1e6 - 5 - 1e5, Gold);
            }
        }

        [Fact]
        public void TheDebugStatsTabCountsTheRoomPurchasesAndTheHighestRoomAndLocation()
        {
            using (var run = new GameRun())
            {
                // Four room purchases in all, the last in environment 1 after switching to it; the
                // debug menu is opened last.
                run.Type("EnvironmentManager PurchaseRoom 0", "UpdatableManager AddTime 20000", "EnvironmentManager PurchaseRoom 1",
                    "EnvironmentManager PurchaseRoom 0", "UpdatableManager AddTime 20000", "EnvironmentManager ChangeEnvironment 1", "wait 1", "EnvironmentManager PurchaseRoom 0", "DebugMenuTrigger Toggle");
                // Reads the Text component of a named scene object, failing if either is missing.
                System.Func<string, string> text = name => UnityEngine.GameObject.Find(name).GetComponent<UnityEngine.UI.Text>().text;
                Assert.Equal(new[] { "4", "1", "1" }, new[] { text("RoomUpgrades"), text("HighestRoom"), text("HighestEnvironment") });
            }
        }
    }
}
