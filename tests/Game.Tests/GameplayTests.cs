/*
 * Plays the running game through GameRun by typing console commands (purchases, button presses and
 * timed waits), and also calls the managers reached through App directly. It then checks wallets,
 * collectables, missions, trophies and on-screen text. Time passes only through the typed waits,
 * so every assertion about spawns, tap intervals or effects comes after a wait of a chosen length.
 * The FOMO test goes on from its own save with Start(run.Restart()), and sets m_server.ClockOffset
 * to move the server's day forward before the next run.
 */
using System.Collections.Generic;
using System.Linq;
using Clicker.Core;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// FOMO offers, couriers, taps, rooms and the top bar, trophies and missions, with the server
    /// stand-in running.
    /// </summary>
    public sealed class GameplayTests : ServerTests
    {
        /// <summary>
        /// Read anew on every use, so each assertion sees the raid-key balance after the latest
        /// typed step.
        /// </summary>
        static MelriLor.Core.Wallet Keys { get { return Profile.Instance.GetWallet(Currency.RaidKeyCurrency); } }

        /// <summary>Presses buy on the store section's first offer and confirms.</summary>
        static void Buy(GameRun run)
        {
            run.Type("Offer1 OnBuyPressed", "wait 0.1", "ConfirmCollectablePurchasePopup ConfirmPressed", "wait 0.1");
        }

        [Fact]
        public void TheLoginSeedBuildsTheDaysOffersWhichKeysBuyAtARisingPriceAndTheSameSeedKeeps()
        {
            var run = Start();
            var offers = App.Get<FomoStoreManager>().Offers;
            Assert.Equal(new[] { Rarity.Common, Rarity.Rare, Rarity.Epic }, offers.Select(o => o.Collectable.Rarity));
            var common = offers[0].Collectable;
            Assert.False(common.IsOwned);

            // Prices step up by 5 for each purchase of an offer: 5, then 10, then 15. From 20
            // keys, 20 - 5 leaves 15 and 15 - 10 leaves 5, which cannot cover the third price.
            Keys.Add(20);
            run.Type("SceneTransitionManager ShowPopup Store", "wait 0.1");
            Buy(run);
            Assert.Equal(15, Keys.Value);
            Assert.True(common.IsOwned);
            Assert.Equal("10", GameRun.Text(GameObject.Find("Offer1"), "Price"));
            // Once the collectable is owned, buying it again adds a duplicate instead.
            int duplicates = common.Duplicates;
            Buy(run);
            Assert.Equal(5, Keys.Value);
            Assert.Equal(duplicates + 1, common.Duplicates);
            string[] ids = offers.Select(o => o.Id).ToArray();

            // Restarting on the same save and the same server day must rebuild the same offers and
            // keep their purchase counts.
            using (run = Start(run.Restart()))
            {
                offers = App.Get<FomoStoreManager>().Offers;
                Assert.Equal(ids, offers.Select(o => o.Id));
                Assert.Equal(2, offers[0].PurchaseCount);
                // The third costs 15: with 5 keys nothing is spent and the not-enough-keys popup opens.
                run.Type("SceneTransitionManager ShowPopup Store", "wait 0.1");
                Buy(run);
                Assert.Equal(5, Keys.Value);
                Assert.Equal(2, offers[0].PurchaseCount);
                Assert.Equal(PopupType.NotEnoughRaidKeys, App.SceneManager.CurrentPopupType);
            }

            // A day later the login's seed is new: the next day's offers, none bought yet.
            m_server.ClockOffset = System.TimeSpan.FromDays(1);
            // Starts from the same save folder, so the server clock is the only thing that differs
            // from the restart above.
            using (run = Start(new GameRun(run.SaveFolder)))
            {
                offers = App.Get<FomoStoreManager>().Offers;
                Assert.NotEqual(ids, offers.Select(o => o.Id));
                Assert.Equal(0, offers[0].PurchaseCount);
            }
        }

        [Fact]
        public void CouriersComeAtTheSpawningIntervalsByWeight()
        {
            using (var run = Start())
            {
                // Seconds at which a courier appeared. They are sampled once per second, so each
                // time is accurate to within a second.
                var spawned = new List<float>();
                var couriers = new List<BasicCourierPresent>();
                BasicCourierPresent shown = null;
                run.Type("EnvironmentManager PurchaseRoom 0");
                for (int second = 1; second <= 300; second++)
                {
                    // Couriers are pooled: a courier shown where none was is a new one.
                    run.Type("wait 1");
                    var now = Object.FindObjectOfType<BasicCourierPresent>();
                    // Only the change from no courier to some courier is recorded, so a courier
                    // that stays in view for several seconds counts once.
                    if (now != null && shown == null) { spawned.Add(second); couriers.Add(now); }
                    shown = now;
                }
                // The bounds are inclusive and allow for the one-second sampling: the first
                // courier comes between 20 and 41 seconds, and later ones come 60 to 122 seconds
                // apart.
                Assert.InRange(spawned[0], 20, 41);
                Assert.True(spawned.Count >= 2);
                for (int i = 1; i < spawned.Count; i++) Assert.InRange(spawned[i] - spawned[i - 1], 60, 122);
                Assert.All(couriers, c => Assert.Equal(PresentDefinition.Type.Basic, c.Definition.PresentType));

                var factory = Object.FindObjectOfType<PresentFactory>();
                // Draws 400 Basic definitions straight from the factory, apart from anything
                // spawned on screen, and counts how many are COURIER_GOLD.
                int golden = Enumerable.Range(0, 400).Count(i => factory.RandomDefinition(PresentDefinition.Type.Basic).ID == "COURIER_GOLD");
                // The range is centred on 300 of 400, about three quarters, with 40 draws of slack
                // either way.
                Assert.InRange(golden, 260, 340);
            }
        }

        [Fact]
        public void RaisingEveryRoomOfALocationToSilverEarnsItsTrophyAndCountsForTheRarityMissions()
        {
            using (var run = Start())
            {
                var trophies = App.Get<TrophyManager>();
                var earned = new List<CurrencyGeneratorRarity>();
                // Every trophy event is recorded. The later check shows that reaching Bronze
                // raised no event and Silver raised exactly one.
                trophies.OnTrophyEarned += (location, room, trophy) => earned.Add(trophy);
                var mission = App.Get<MissionManager>().Missions.First(m => m.Definition.ID == "SILVER_ROOMS");
                Profile.Instance.GetWallet(Currency.SoftCurrency).Add(1e6);
                EnvironmentManager.Context.MultiBuyValue = 10;
                run.Type("EnvironmentManager PurchaseRoom 0", "EnvironmentManager PurchaseRoom 1");
                Assert.Equal(CurrencyGeneratorRarity.Bronze, trophies.GetCurrentTrophyForEnvironment(0));
                // Two of the location's rooms count toward the mission so far, and it sits at
                // stage index 1.
                Assert.Equal(2, mission.CurrentStageProgress());
                Assert.Equal(1, mission.CurrentStageIndex);
                run.Type("EnvironmentManager PurchaseRoom 2");
                Assert.Equal(CurrencyGeneratorRarity.Silver, trophies.GetCurrentTrophyForEnvironment(0));
                Assert.Equal(new[] { CurrencyGeneratorRarity.Silver }, earned);
                Assert.True(mission.IsCompleted);
                Assert.Equal(1, App.Get<MissionManager>().Missions.First(m => m.Definition.ID == "CRYPT_RARITY").CurrentStageIndex);
                // 20 + 200 + 2000 a second, times the Silver trophy's 1.5
                Assert.Equal(3330, App.Get<CurrencyGeneratorManager>().CalculateTotalMultipliedOutputPerSecond(MultiplierTypes.AllOnline), 6);
            }
        }

        /// <summary>
        /// transform.Find returns null for a missing path, so a wrong path fails here with a
        /// NullReferenceException rather than a text mismatch.
        /// </summary>
        static string TextOf(Component owner, string path) { return owner.transform.Find(path).GetComponent<UnityEngine.UI.Text>().text; }

        [Fact]
        public void TappingARoomInAnAuditHurtsItsRaidersByTheRoomLevelsTapDamageOncePerInterval()
        {
            using (var run = Start())
            {
                Profile.Instance.GetWallet(Currency.SoftCurrency).Add(1e6);
                run.Type("EnvironmentManager PurchaseRoom 0", "EnvironmentManager PurchaseRoom 1");
                var floor = (RoomUI)EnvironmentManager.GetFloor(0);
                Assert.False(floor.TapRoom(Vector3.zero));
                Assert.True(App.Get<AuditManager>().StartAudit(0));
                // Sums the Health of the raiders that RaidersInRoom(0, 0) yields, walking its
                // enumerator by hand. Zero means none are there yet or all are dead.
                System.Func<int> health = () =>
                {
                    int total = 0;
                    for (var raiders = App.RaidManager.RaidersInRoom(0, 0); raiders.MoveNext();) total += raiders.Current.Health;
                    return total;
                };
                // Polls every 0.1 seconds for up to 300 steps (30 seconds), and stops as soon as
                // any raider health shows.
                for (int i = 0; i < 300 && health() == 0; i++) run.Type("wait 0.1");

                // One room (LVL001) taps for 2; a tap sooner than the interval does nothing.
                int before = health();
                Assert.True(floor.TapRoom(Vector3.zero));
                Assert.Equal(before - 2, health());
                Assert.False(floor.TapRoom(Vector3.zero));
                Assert.Equal(before - 2, health());

                // Five rooms (LVL002) tap for 4, 25 (LVL004) for 16, 50 (LVL005) for 32 (the raider has 8 left).
                foreach (var (buy, damage) in new[] { (4, 4), (20, 16), (25, 32) })
                {
                    // The buy counts add up from the one room: 1 + 4 = 5, 5 + 20 = 25, 25 + 25 =
                    // 50.
                    EnvironmentManager.Context.MultiBuyValue = buy;
                    // The 0.2-second wait also lets the tap interval pass, so the tap below
                    // counts.
                    run.Type("EnvironmentManager PurchaseRoom 0", "wait 0.2");
                    before = health();
                    Assert.True(before > 0);
                    Assert.True(floor.TapRoom(Vector3.zero));
                    // Math.Max keeps the expected health at zero when the damage exceeds what is
                    // left, as with 32 against 8 in the last step.
                    Assert.Equal(System.Math.Max(0, before - damage), health());
                }
            }
        }

        [Fact]
        public void AnArchersShotShowsWhileItFliesAndItsImpactWhereItHitsUntilTheImpactEnds()
        {
            using (var run = Start())
            {
                Profile.Instance.GetWallet(Currency.SoftCurrency).Add(1e6);
                run.Type("EnvironmentManager PurchaseRoom 0", "EnvironmentManager PurchaseRoom 1");
                var archer = App.Get<CharacterManager>().GetDefenderByStringId("goblin_archer");
                archer.Adopt();
                CollectionTests.Guard(run, 0, 2);
                Assert.True(App.Get<AuditManager>().StartAudit(0));
                RaidProjectile shot = null;
                // Polls every 0.05 seconds, for up to 10 seconds, until a projectile exists.
                for (int i = 0; i < 200 && shot == null; i++) { run.Type("wait 0.05"); shot = Object.FindObjectOfType<RaidProjectile>(); }
                Assert.Same(archer, shot.Projectile.Attacker);
                System.Func<RaidProjectileImpact> impact = () => Object.FindObjectsOfType<RaidProjectileImpact>().FirstOrDefault(v => v.gameObject.activeInHierarchy);
                for (int i = 0; i < 20 && impact() == null; i++) run.Type("wait 0.05");
                var shown = impact();
                Assert.Equal(0, shown.EnvironmentIndex);
                run.Type("wait 0.2");
                // Assert.False on a Unity object uses its bool conversion, which turns false once
                // the object is destroyed. By now the shot is gone while its impact remains.
                Assert.False(shot);
                Assert.True(shown);
                run.Type("wait 1");
                Assert.False(shown);
            }
        }

        [Fact]
        public void TappingADefenderOrATrapInTheOwnDungeonPokesItWithItsPokeSound()
        {
            using (var run = Start())
            {
                App.Get<CharacterManager>().GetDefenderByStringId("imp").Adopt();
                run.Type("EnvironmentManager PurchaseRoom 0");
                CollectionTests.Guard(run, 0, 2);
                CollectionTests.PlaceSpikePit(run);
                run.Type("wait 0.1");
                var floor = (RoomUI)EnvironmentManager.GetFloor(0);
                // Lists the clip names on the sound manager's audio sources, so a poke that was
                // played shows up by name.
                System.Func<string[]> clips = () => App.SoundManager.GetComponents<AudioSource>().Where(s => s.clip != null).Select(s => s.clip.name).ToArray();

                var at = floor.RaidLocators.DefenderLocator.position;
                // Invariant formatting keeps a dot as the decimal point in the typed coordinates,
                // whatever the current culture.
                run.Type(System.FormattableString.Invariant($"Room0 TapRoom {at.x},{at.y}"));
                Assert.Contains(clips(), clip => clip.StartsWith("imp_poke"));
                // The wait lets the tap interval pass before the second tap.
                run.Type("wait 0.2");
                Assert.True(floor.TapRoom(floor.RaidLocators.TrapLocator.position));
                Assert.Contains("spike_pit_poke", clips());
            }
        }

        [Fact]
        public void ARoomsButtonsBuyAndUpgradeItAndTheTopBarsArrowsMoveBetweenLocations()
        {
            using (var run = Start())
            {
                var floor = (RoomUI)EnvironmentManager.GetFloor(0);
                var unpurchased = floor.GetComponentInChildren<RoomUIUnpurchasedState>();
                Assert.False(floor.PurchasedState.gameObject.activeSelf);
                // The first room is bought without adding any gold beforehand.
                unpurchased.OnPurchasePressed();
                Assert.False(unpurchased.gameObject.activeSelf);
                Assert.True(floor.PurchasedState.gameObject.activeSelf);
                Profile.Instance.GetWallet(Currency.SoftCurrency).Add(100);
                floor.PurchasedState.OnPurchasePressed();
                Assert.Equal(2, CurrencyGeneratorManager.Instance.GetGenerator(0, 0).Count);
                Assert.Equal("2", TextOf(floor, "Purchased/Info/Count"));

                var bar = Object.FindObjectOfType<TopBarInEnvironmentLayer>();
                Assert.Equal("1. Crypt", TextOf(bar, "Name"));
                run.Type("TopBarInEnvironmentLayer NavigationRightPressed");
                run.Type("wait 1.1");
                Assert.Equal(1, EnvironmentManager.CurrentEnvironmentIndex);
                Assert.Equal("2. Catacombs", TextOf(bar, "Name"));
                // The room now shows the Catacombs' first room, not bought.
                Assert.True(unpurchased.gameObject.activeSelf);

                // Left twice: round to the last location, past those unlocked, which is not named.
                run.Type("TopBarInEnvironmentLayer NavigationLeftPressed");
                run.Type("wait 1.1");
                run.Type("TopBarInEnvironmentLayer NavigationLeftPressed");
                run.Type("wait 1.1");
                // From index 1, left goes to 0 and then wraps to 3, the last of four locations.
                Assert.Equal(3, EnvironmentManager.CurrentEnvironmentIndex);
                Assert.False(bar.transform.Find("Name").gameObject.activeSelf);
                Assert.True(bar.transform.Find("Unknown").gameObject.activeSelf);
            }
        }
    }
}
