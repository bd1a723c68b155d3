using System.Collections.Generic;
using Xunit;

namespace Game.Tests
{
    public class CollectionTests
    {
        static EconomyWallet Wallet(Currency currency) { return Profile.Instance.GetWallet(currency); }
        static Defender Monster(string id) { return App.Get<CharacterManager>().GetDefenderByStringId(id); }
        static Trap TrapById(string id) { return App.Get<TrapManager>().GetTrapByStringId(id); }
        static DefenseSetup Setup(DefenseSetupType type) { return App.Get<DefenseSetupManager>().GetDefenseSetup(type); }

        /// <summary>Levels as the monster panel does: the row's gold first, then LevelUp.</summary>
        static bool PayAndLevel(Defender defender)
        {
            double cost = defender.GetLevelData().LevelUpGoldCost;
            if (!defender.CanLevelUp() || !Wallet(Currency.SoftCurrency).Spend(cost, EconomyTracking.Context.Monster_Leveling)) return false;
            defender.LevelUp();
            return true;
        }

        [Fact]
        public void AdoptingOwnsAMonsterAndLevellingSpendsGoldAndDuplicatesAndRaisesItsStats()
        {
            var run = new GameRun();
            var imp = Monster("imp");
            Assert.True(imp.IsUnlocked);
            Assert.False(imp.IsOwned);
            imp.Adopt();
            Assert.True(imp.IsOwned && imp.IsNew);
            Assert.Equal(2, imp.DuplicatesRequiredForNextLevel());

            Wallet(Currency.SoftCurrency).Add(150, EconomyTracking.Context.None);
            Assert.False(PayAndLevel(imp));
            imp.AddDuplicates(3);
            Assert.True(PayAndLevel(imp));
            Assert.Equal(2, imp.Level);
            Assert.Equal(1, imp.Duplicates);
            Assert.Equal(50, Wallet(Currency.SoftCurrency).Value);
            Assert.Equal(50, imp.MaxHealth);
            Assert.Equal(15f, imp.DeterminePowerLevel(Character.Side.Defense));

            imp.AddDuplicates(3);
            Assert.False(PayAndLevel(imp));
            Assert.Equal(2, imp.Level);
            Assert.Equal(4, imp.Duplicates);
            Assert.Equal(50, Wallet(Currency.SoftCurrency).Value);

            run = run.Restart();
            using (run)
            {
                imp = Monster("imp");
                Assert.True(imp.IsOwned);
                Assert.Equal(2, imp.Level);
                Assert.Equal(4, imp.Duplicates);
                Assert.Equal(6, imp.CalculateTotalDuplicatesAcquired());
            }
        }

        [Fact]
        public void AssigningADefenderAndPlacingATrapChangeTheSetupAndAreKeptAcrossARestart()
        {
            var run = new GameRun();
            var events = new List<string>();
            App.Get<DefenseSetupManager>().OnDefenderAssigned += (d, e, r) => events.Add(d.Id + e + r);
            var imp = Monster("imp");
            imp.Adopt();
            TrapById("spike_pit").Adopt();
            var setup = App.Get<DefenseSetupManager>().GetCurrentDefenseSetup();
            Assert.True(setup.AssignDefender(imp, 0, 1));
            Assert.True(setup.AssignTrap("spike_pit", 0, 1));
            Assert.False(setup.AssignDefender(Monster("ogre"), 0, 2));
            Assert.Equal(new[] { "imp01" }, events);
            Assert.Same(imp, App.Get<CharacterManager>().GetDefender(0, 1));
            Assert.Equal(1, imp.RoomIndex);
            Assert.Equal(20f, PowerLevel.CalculateForLocation(DefenseSetupType.OwnAuditDefense, 0, Character.Side.Defense));

            run = run.Restart();
            using (run)
            {
                setup = Setup(DefenseSetupType.OwnAuditDefense);
                Assert.Same(Monster("imp"), setup.GetAssignedDefender(0, 1));
                Assert.Same(TrapById("spike_pit"), setup.GetAssignedTrap(0, 1));
                Assert.Empty(Setup(DefenseSetupType.OwnPvPDefense).Defenders);
            }
        }

        [Fact]
        public void ADeadDefenderIsRevivedForItsCostAndASpentTrapRechargedForItsCost()
        {
            using (var run = new GameRun())
            {
                var imp = Monster("imp");
                var trap = TrapById("spike_pit");
                imp.Adopt();
                trap.Adopt();
                App.Get<DefenseSetupManager>().GetCurrentDefenseSetup().AssignDefender(imp, 0, 0);
                Wallet(Currency.PremiumCurrency).Add(100, EconomyTracking.Context.None);

                imp.ApplyDamage(imp.MaxHealth);
                Assert.False(imp.IsAlive());
                Assert.Equal(10, imp.DetermineCostToReviveNow());
                run.Type("UpdatableManager AddTime 60");
                Assert.Equal(540, imp.DetermineTimeToRevive());
                Assert.True(App.Get<CharacterManager>().ReviveDefender(0, 0, "Room"));
                Assert.Equal(91, Wallet(Currency.PremiumCurrency).Value);
                Assert.Equal(imp.MaxHealth, imp.Health);

                while (trap.UseCharge()) { }
                Assert.Equal(0, trap.Charges);
                Assert.Equal(30, trap.CalculateTotalRechargePrice());
                Assert.True(App.Get<TrapManager>().RechargeTrap(trap, "Room"));
                Assert.Equal(61, Wallet(Currency.PremiumCurrency).Value);
                Assert.Equal(3, trap.Charges);
            }
        }

        [Fact]
        public void BuyingAndLevellingAnArtifactSpendsTheStoreCostAndChangesItsMultiplier()
        {
            var run = new GameRun();
            var artifacts = App.Get<ArtifactManager>();
            var idol = artifacts.GetArtifactByID("golden_idol");
            var effects = App.Get<CharacterEffectManager>();
            Assert.Equal(1f, effects.GlobalDungeonDollarsPrestigeMultiplier());
            Wallet(Currency.PrestigeCurrency).Add(50, EconomyTracking.Context.None);

            Assert.True(artifacts.PurchaseArtifact(idol));
            Assert.Equal(40, Wallet(Currency.PrestigeCurrency).Value);
            Assert.Equal(1.1f, effects.GlobalDungeonDollarsPrestigeMultiplier(), 4);
            Assert.True(artifacts.PurchaseArtifact(idol));
            Assert.Equal(15, Wallet(Currency.PrestigeCurrency).Value);
            Assert.Equal(1.15f, effects.GlobalDungeonDollarsPrestigeMultiplier(), 4);
            Assert.False(artifacts.PurchaseArtifact(idol));
            Assert.Equal(2, idol.Level);
            Assert.Equal(15, Wallet(Currency.PrestigeCurrency).Value);

            run = run.Restart();
            using (run)
            {
                Assert.Equal(2, App.Get<ArtifactManager>().GetArtifactByID("golden_idol").Level);
                Assert.Equal(1.15f, App.Get<CharacterEffectManager>().GlobalDungeonDollarsPrestigeMultiplier(), 4);
            }
        }
    }
}
