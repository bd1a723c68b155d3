/*
 * Grants chests and rewards inside a GameRun and checks the rolled currencies and collectables,
 * the rarity draw rules, and that results reach storage and survive a restart. The helpers read
 * wallets and collectables through the running app. Saved reloads KeyValueStorage, so a value is
 * compared with what was written rather than with memory. Two tests keep the run outside a using
 * because Restart replaces it, and only the restarted run is disposed.
 */
using System.Linq;
using Clicker.Core;
using MelriLor.Core.Storage;
using Xunit;

namespace Game.Tests
{
    public class ChestTests
    {
        static double Value(Currency currency) { return Profile.Instance.GetWallet(currency).Value; }
        static ICollectable Monster(string id) { return App.Get<CharacterManager>().GetCollectableById(id); }
        static ICollectable TrapById(string id) { return App.Get<TrapManager>().GetCollectableById(id); }

        /// <summary>The wallet's value as the profile file holds it now.</summary>
        static double Saved(Currency currency)
        {
            // Reloading first makes the read reflect the file; 0.0 is passed as the default for a
            // wallet key that is not stored yet.
            KeyValueStorage.Load();
            return (double)KeyValueStorage.GetValue("wallet:" + currency, 0.0);
        }

        /// <summary>
        /// Makes and grants the chest in one call, under the calendar reward context, and returns
        /// it so its rolled Rewards can be checked.
        /// </summary>
        static Chest Obtain(string chestId)
        {
            Chest chest = App.ChestManager.MakeChest(chestId);
            App.Get<ChestRewardManager>().ObtainChest(chest, EconomyTracking.Context.Calendar_Reward);
            return chest;
        }

        [Fact]
        public void ObtainingAChestGrantsItsRolledCurrenciesAndCollectablesAndSaves()
        {
            var run = new GameRun();
            Chest gold = Obtain("chest_gold");
            // InRange is inclusive at both ends, so a roll of exactly 100 or 200 passes.
            Assert.InRange(Value(Currency.SoftCurrency), 100, 200);
            Assert.InRange(Value(Currency.PremiumCurrency), 5, 10);
            Assert.Equal(1, Value(Currency.RaidKeyCurrency));
            Assert.InRange(Value(Currency.PoisonCurrency), 2, 3);
            // Assert.Equal on sequences compares in order, so the rewards must come in exactly
            // this order.
            Assert.Equal(new[] { PendingRewardType.SoftCurrency, PendingRewardType.PremiumCurrency, PendingRewardType.RaidKeyCurrency, PendingRewardType.PoisonCurrency },
                gold.Rewards.Select(r => r.Type));

            // Chance 2 of commons: two sure draws among the unlocked commons; the rare (ogre) is
            // still locked, so its draw gives nothing; the named dragon is adopted.
            Chest monsters = Obtain("chest_monsters");
            // Every character reward that is not the dragon counts as a common draw here.
            var commons = monsters.Rewards.Where(r => r.CharacterReward != null && r.CharacterReward.ID != "dragon").ToList();
            Assert.Equal(2, commons.Count);
            Assert.All(commons, r => Assert.Contains(r.CharacterReward.ID, new[] { "imp", "goblin_archer" }));
            Assert.All(commons, r => Assert.InRange(r.CharacterReward.Duplicates, 1, 3));
            Assert.Contains(monsters.Rewards, r => r.Type == PendingRewardType.NewCharacter && r.CharacterReward.ID == "dragon");
            Assert.False(Monster("ogre").IsOwned);
            Assert.True(Monster("imp").IsOwned || Monster("goblin_archer").IsOwned);

            // With an event offer naming the dragon, its epic event range adds two more.
            var offer = new LimitedTimeOffer().LoadForRewardUntracked("lte", new LimitedTimeOfferDefinition.EventInfo { RewardType = LimitedTimeOfferDefinition.LimitedTimeOfferType.Monster, RewardID = "dragon" });
            Chest again = App.ChestManager.MakeChest("chest_monsters");
            App.Get<ChestRewardManager>().ObtainChest(again, EconomyTracking.Context.PvP_Event, offer);
            Assert.Same(offer, again.Offer);
            // The test expects 3 after this grant of 2, so the dragon held 1 before it, left from
            // the first chest.
            Assert.Contains(again.Rewards, r => r.Type == PendingRewardType.DuplicateCharacter && r.CharacterReward.ID == "dragon" && r.CharacterReward.Duplicates == 2);
            Assert.Equal(3, Monster("dragon").Duplicates);
            double premium = Value(Currency.PremiumCurrency);
            // Compares memory with the reloaded file, so the grant must already be saved before
            // any restart.
            Assert.Equal(premium, Saved(Currency.PremiumCurrency));

            // Restart gives a new run, which the using disposes; the checks below show that
            // ownership, duplicates and premium currency came back.
            run = run.Restart();
            using (run)
            {
                Assert.True(Monster("dragon").IsOwned);
                Assert.Equal(3, Monster("dragon").Duplicates);
                Assert.Equal(premium, Value(Currency.PremiumCurrency));
            }
        }

        [Fact]
        public void ADrawByRarityFollowsTheUnlockWeights()
        {
            using (var run = new GameRun())
            {
                // The ogre, the only rare, has no first-time weight: unlocked by a Catacombs room,
                // it is still not drawn until it is owned.
                Profile.Instance.GetWallet(Currency.SoftCurrency).Add(1e6, EconomyTracking.Context.None);
                // The million gold added above pays for these purchases; the second room is bought
                // after changing to environment 1.
                run.Type("EnvironmentManager PurchaseRoom 0", "EnvironmentManager ChangeEnvironment 1", "EnvironmentManager PurchaseRoom 0");
                Chest chest = Obtain("chest_monsters");
                Assert.DoesNotContain(chest.Rewards, r => r.CharacterReward != null && r.CharacterReward.ID == "ogre");
                // The log shows that the rare draw found no candidate, which is why no ogre
                // appears.
                Assert.Contains(run.Log, l => l.Contains("No Rare collectable to give"));
                // Once adopted and so owned, the ogre can be drawn, and the next chest gives it
                // back as a duplicate.
                Monster("ogre").Adopt();
                chest = Obtain("chest_monsters");
                Assert.Contains(chest.Rewards, r => r.Type == PendingRewardType.DuplicateCharacter && r.CharacterReward.ID == "ogre");
            }
        }

        [Fact]
        public void ApplyingARewardGrantsItsRowAndSaves()
        {
            var run = new GameRun();
            var rewards = App.Get<RewardManager>();
            run.Type("EnvironmentManager PurchaseRoom 0");
            double gold = Value(Currency.SoftCurrency);
            rewards.ApplyReward(rewards.FindReward("reward_traps_spells"), MultiplierTypes.AllOnline, EconomyTracking.Context.IAP);
            // Two minutes of the rooms' income: one room at 1 a second.
            Assert.Equal(gold + 120, Value(Currency.SoftCurrency), 6);
            Assert.InRange(Value(Currency.PrestigeCurrency), 1, 4);
            // The sure common trap (spike_pit, the only common) comes with two cards: one adopts it.
            Assert.True(TrapById("spike_pit").IsOwned);
            Assert.Equal(1, TrapById("spike_pit").Duplicates);
            Assert.True(TrapById("boulder").IsOwned);
            // Allows either no duplicate or one, as this grant varies between runs.
            Assert.InRange(TrapById("boulder").Duplicates, 0, 1);
            // Checks that the prestige grant is already in the file, since Saved reloads it.
            Assert.Equal(Value(Currency.PrestigeCurrency), Saved(Currency.PrestigeCurrency));

            run = run.Restart();
            using (run)
            {
                Assert.True(TrapById("boulder").IsOwned);
                Assert.Equal(1, TrapById("spike_pit").Duplicates);
            }
        }
    }
}
