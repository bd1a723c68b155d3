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
        static MelriLor.Core.Wallet Keys { get { return Profile.Instance.GetWallet(Currency.RaidKeyCurrency); } }

        /// <summary>Presses buy on an offer and confirms, as FomoItemPopulator and the popup do.</summary>
        static void Buy(GameRun run, FomoOffer offer)
        {
            App.Get<FomoStoreManager>().OpenPurchaseConfirmation(offer);
            run.Type("wait 0.1", "ConfirmCollectablePurchasePopup ConfirmPressed", "wait 0.1");
        }

        [Fact]
        public void TheLoginSeedBuildsTheDaysOffersWhichKeysBuyAtARisingPriceAndTheSameSeedKeeps()
        {
            var run = Start();
            var offers = App.Get<FomoStoreManager>().Offers;
            Assert.Equal(new[] { Rarity.Common, Rarity.Rare, Rarity.Epic }, offers.Select(o => o.Collectable.Rarity));
            var common = offers[0].Collectable;
            Assert.False(common.IsOwned);

            Keys.Add(20);
            Buy(run, offers[0]);
            Assert.Equal(15, Keys.Value);
            Assert.True(common.IsOwned);
            int duplicates = common.Duplicates;
            Buy(run, offers[0]);
            Assert.Equal(5, Keys.Value);
            Assert.Equal(duplicates + 1, common.Duplicates);
            string[] ids = offers.Select(o => o.Id).ToArray();

            using (run = Start(run.Restart()))
            {
                offers = App.Get<FomoStoreManager>().Offers;
                Assert.Equal(ids, offers.Select(o => o.Id));
                Assert.Equal(2, offers[0].PurchaseCount);
                // The third costs 15: with 5 keys nothing is spent and the not-enough-keys popup opens.
                Buy(run, offers[0]);
                Assert.Equal(5, Keys.Value);
                Assert.Equal(2, offers[0].PurchaseCount);
                Assert.Equal(PopupType.NotEnoughRaidKeys, App.SceneManager.CurrentPopupType);
            }
        }

        [Fact]
        public void CouriersComeAtTheSpawningIntervalsByWeightAndPayWhenTapped()
        {
            using (var run = Start())
            {
                var spawned = new List<float>();
                var couriers = new List<BasicCourierPresent>();
                BasicCourierPresent shown = null;
                run.Type("EnvironmentManager PurchaseRoom 0");
                for (int second = 1; second <= 300; second++)
                {
                    // Couriers are pooled: a courier shown where none was is a new one.
                    run.Type("wait 1");
                    var now = Object.FindObjectOfType<BasicCourierPresent>();
                    if (now != null && shown == null) { spawned.Add(second); couriers.Add(now); }
                    shown = now;
                }
                Assert.InRange(spawned[0], 20, 41);
                Assert.True(spawned.Count >= 2);
                for (int i = 1; i < spawned.Count; i++) Assert.InRange(spawned[i] - spawned[i - 1], 60, 122);
                Assert.All(couriers, c => Assert.Equal(PresentDefinition.Type.Basic, c.Definition.PresentType));

                var factory = Object.FindObjectOfType<PresentFactory>();
                int gold = Enumerable.Range(0, 400).Count(i => factory.RandomDefinition(PresentDefinition.Type.Basic).ID == "COURIER_GOLD");
                Assert.InRange(gold, 260, 340);

                while (Object.FindObjectOfType<BasicCourierPresent>() == null) run.Type("wait 1");
                var courier = Object.FindObjectOfType<BasicCourierPresent>();
                double gems = Profile.Instance.GetWallet(Currency.PremiumCurrency).Value;
                Assert.True(App.Get<PresentManager>().TapPresent(courier.transform.position));
                run.Type("wait 1");
                Assert.True(courier.RewardGiven);
            }
        }

        [Fact]
        public void RaisingEveryRoomOfALocationToSilverEarnsItsTrophyAndCountsForTheRarityMission()
        {
            using (var run = Start())
            {
                var trophies = App.Get<TrophyManager>();
                var earned = new List<CurrencyGeneratorRarity>();
                trophies.OnTrophyEarned += (location, room, trophy) => earned.Add(trophy);
                var mission = App.Get<MissionManager>().Missions.First(m => m.Definition.ID == "SILVER_ROOMS");
                Profile.Instance.GetWallet(Currency.SoftCurrency).Add(1e6);
                EnvironmentManager.Context.MultiBuyValue = 10;
                run.Type("EnvironmentManager PurchaseRoom 0", "EnvironmentManager PurchaseRoom 1");
                Assert.Equal(CurrencyGeneratorRarity.Bronze, trophies.GetCurrentTrophyForEnvironment(0));
                Assert.Equal(2, mission.CurrentStageProgress());
                Assert.Equal(1, mission.CurrentStageIndex);
                run.Type("EnvironmentManager PurchaseRoom 2");
                Assert.Equal(CurrencyGeneratorRarity.Silver, trophies.GetCurrentTrophyForEnvironment(0));
                Assert.Equal(new[] { CurrencyGeneratorRarity.Silver }, earned);
                Assert.True(mission.IsCompleted);
            }
        }
    }
}
