/*
 * Drives the game through GameRun, whose Type calls take lines of the form "object method args",
 * "wait seconds" or "object#n method" for the n-th clone. The tests then check defenders, traps,
 * artifacts and spells through the managers reached by App.Get. Each test builds its own run.
 * Tests that call Restart check what the save brings back, so any assert made before a restart
 * describes state that must survive it. Guard and PlaceSpikePit are internal so other test classes
 * can reuse the picker and debug-menu steps. Monsters must be adopted before Guard can pick them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class CollectionTests
    {
        /// <summary>
        /// Shorthands that go through the live profile and managers, so they only work while a
        /// GameRun is up.
        /// </summary>
        static EconomyWallet Wallet(Currency currency) { return Profile.Instance.GetWallet(currency); }
        static Defender Monster(string id) { return App.Get<CharacterManager>().GetDefenderByStringId(id); }
        static Trap TrapById(string id) { return App.Get<TrapManager>().GetTrapByStringId(id); }
        static DefenseSetup Setup(DefenseSetupType type) { return App.Get<DefenseSetupManager>().GetDefenseSetup(type); }

        /// <summary>Picks the room's defender on its picker: item 1 is the empty slot, then the monsters owned, in the database's order.</summary>
        internal static void Guard(GameRun run, int room, int item)
        {
            // The short wait lets the picker's items exist before one is selected.
            run.Type("Room" + room + " _SelectDefender", "wait 0.1", "DefenderSelectItem(Clone)#" + item + " Select");
        }

        /// <summary>Buys the spike pit on the debug menu's traps tab (the third, by id) and places it in a random bought room.</summary>
        internal static Trap PlaceSpikePit(GameRun run, bool place = true)
        {
            // With place false, "wait 0" takes the place of the random assignment, so the trap is
            // only bought and the menu is still toggled shut at the end.
            run.Type("DebugMenuTrigger Toggle", "DebugTrapsScreen ChangeTrap false", "DebugTrapsScreen BuyTrap", place ? "DebugTrapsScreen RandomAssignTrap" : "wait 0", "DebugMenuTrigger Toggle");
            return TrapById("spike_pit");
        }

        /// <summary>
        /// A fresh assignment raises OnDefenderAssigned once, with the id, environment and room
        /// joined: the imp in room 1 of environment 0 logs "imp01". RandomAssignTrap can only pick
        /// room 0, the one bought room, which is where the restarted setup must still find the
        /// spike pit. The PvP setup must stay empty throughout.
        /// </summary>
        [Fact]
        public void AssigningADefenderAndPlacingATrapChangeTheSetupAndAreKeptAcrossARestart()
        {
            var run = new GameRun();
            var events = new List<string>();
            App.Get<DefenseSetupManager>().OnDefenderAssigned += (d, e, r) => events.Add(d.Id + e + r);
            var imp = Monster("imp");
            imp.Adopt();
            run.Type("EnvironmentManager PurchaseRoom 0");
            Guard(run, 1, 2);
            PlaceSpikePit(run);
            // The picker lists owned monsters only: the setup refuses any other.
            Assert.False(App.Get<DefenseSetupManager>().GetCurrentDefenseSetup().AssignDefender(Monster("ogre"), 0, 2));
            Assert.Equal(new[] { "imp01" }, events);
            Assert.Same(imp, App.Get<CharacterManager>().GetDefender(0, 1));
            Assert.Equal(1, imp.RoomIndex);
            Assert.Equal(20f, PowerLevel.CalculateForLocation(DefenseSetupType.OwnAuditDefense, 0, Character.Side.Defense));

            // The restarted run replaces the variable, so the using block disposes the new run
            // rather than the first.
            run = run.Restart();
            using (run)
            {
                var setup = Setup(DefenseSetupType.OwnAuditDefense);
                Assert.Same(Monster("imp"), setup.GetAssignedDefender(0, 1));
                Assert.Same(TrapById("spike_pit"), setup.GetAssignedTrap(0, 0));
                Assert.Empty(Setup(DefenseSetupType.OwnPvPDefense).Defenders);
            }
        }

        /// <summary>
        /// With no gems, the room shows 10 for the revive and 30 for the recharge, and both
        /// purchases fail. After 100 gems and 60 s of added time, both succeed. That leaves 100 - 9
        /// - 29 = 62 gems, with the imp at full health and the trap at 3 charges.
        /// </summary>
        [Fact]
        public void TheRoomsStatusRevivesADeadDefenderAndRechargesASpentTrapForGemsAndRefusesWithout()
        {
            using (var run = new GameRun())
            {
                var imp = Monster("imp");
                imp.Adopt();
                run.Type("EnvironmentManager PurchaseRoom 0");
                Guard(run, 0, 2);
                var trap = PlaceSpikePit(run);
                // Once a defender is set, the room shows its Portrait and hides the SelectDefender
                // button.
                var room = GameObject.Find("Room0").transform;
                Assert.True(room.Find("Portrait").gameObject.activeSelf);
                Assert.False(room.Find("SelectDefender").gameObject.activeSelf);

                imp.ApplyDamage(imp.MaxHealth);
                // UseCharge returns false once nothing is left, so this empties the trap whatever
                // its charge count.
                while (trap.UseCharge()) { }
                // These purchases are tried with an empty gem wallet, so the imp stays dead and
                // the trap stays at 0.
                run.Type("Room0 ToggleTrapChargeUI", "Room0 _PurchaseRevive", "Room0 _PurchaseTrapRecharge");
                Assert.Equal("10", room.Find("Revive/Cost").GetComponent<Text>().text);
                Assert.Equal("30", room.Find("TrapCharges/Cost").GetComponent<Text>().text);
                Assert.False(imp.IsAlive());
                Assert.Equal(0, trap.Charges);

                Wallet(Currency.PremiumCurrency).Add(100, EconomyTracking.Context.None);
                run.Type("UpdatableManager AddTime 60", "Room0 _PurchaseRevive", "Room0 _PurchaseTrapRecharge");
                // A minute less to wait on each: 9 and 29 gems.
                Assert.Equal(62, Wallet(Currency.PremiumCurrency).Value);
                Assert.Equal(imp.MaxHealth, imp.Health);
                Assert.Equal(3, trap.Charges);
                // The Revive panel hides once the defender is alive again.
                Assert.False(room.Find("Revive").gameObject.activeSelf);

                // The picker's empty slot clears the room.
                Guard(run, 0, 1);
                // Item 1 is the picker's empty slot, so the room has no defender and shows its
                // picker button again.
                Assert.Null(App.Get<CharacterManager>().GetDefender(0, 0));
                Assert.True(room.Find("SelectDefender").gameObject.activeSelf);
            }
        }

        /// <summary>
        /// Duplicates for a monster that can't be unlocked yet are dropped: the dragon keeps 0 and
        /// stays unowned. Buying room 0 of environment 0 makes the ogre unlockable, and a room in
        /// environment 1 does the same for the dragon. An unowned but unlockable monster is adopted
        /// by AddDuplicates, which uses one duplicate: 3 added leaves 2.
        /// </summary>
        [Fact]
        public void DuplicatesAreIgnoredWhileLockedAdoptWhenUnownedAndStopAtTheTopLevelOrWhileDead()
        {
            using (var run = new GameRun())
            {
                var dragon = Monster("dragon");
                dragon.AddDuplicates(5);
                Assert.False(dragon.IsOwned);
                Assert.Equal(0, dragon.Duplicates);

                var ogre = Monster("ogre");
                var rooms = App.Get<Clicker.Core.CurrencyGeneratorManager>();
                Wallet(Currency.SoftCurrency).Add(1e6, EconomyTracking.Context.None);
                run.Type("EnvironmentManager PurchaseRoom 0");
                Assert.True(rooms.GetGenerator(0, 0).IsPurchased);
                Assert.True(ogre.CanBeUnlocked);
                run.Type("EnvironmentManager ChangeEnvironment 1", "EnvironmentManager PurchaseRoom 0");
                Assert.True(rooms.GetGenerator(1, 0).IsPurchased);
                ogre.AddDuplicates(3);
                Assert.True(ogre.IsOwned);
                Assert.Equal(2, ogre.Duplicates);
                Assert.True(dragon.CanBeUnlocked);

                // 1000 damage kills the ogre, and a dead monster counts as busy and can't level
                // up.
                ogre.ApplyDamage(1000);
                Assert.True(ogre.IsBusy());
                Assert.False(ogre.CanLevelUp());
                ogre.Revive();
                ogre.AddDuplicates(100);
                // Ten calls are made, but levelling stops at level 5. The ogre holds 102
                // duplicates before levelling and 87 after, so the levels cost 15. The total
                // acquired is the 87 held plus the 15 spent.
                for (int i = 0; i < 10; i++) ogre.LevelUp();
                Assert.Equal(5, ogre.Level);
                Assert.True(ogre.IsLevelMaxed());
                Assert.Equal(87, ogre.Duplicates);
                Assert.Equal(102, ogre.CalculateTotalDuplicatesAcquired());
            }
        }

        /// <summary>
        /// No room is bought here, and the trap is bought but not placed. Time alone revives the
        /// imp and recharges the trap, without any gems. ReviveDefender refuses a living defender
        /// and RechargeTrap refuses a full trap.
        /// </summary>
        [Fact]
        public void ReviveAndRechargeComeWithTimeAndAreRefusedWhenNotNeeded()
        {
            using (var run = new GameRun())
            {
                var imp = Monster("imp");
                imp.Adopt();
                Guard(run, 0, 2);
                var trap = PlaceSpikePit(run, false);
                var characters = App.Get<CharacterManager>();

                Assert.False(characters.ReviveDefender(0, 0, "Room"));
                imp.ApplyDamage(imp.MaxHealth);
                Assert.False(imp.IsAlive());
                // 600 s is enough for the dead imp to come back on its own.
                run.Type("UpdatableManager AddTime 600");
                Assert.True(imp.IsAlive());

                Assert.False(App.Get<TrapManager>().RechargeTrap(trap, "Room"));
                trap.UseCharge();
                trap.UseCharge();
                // The numbers fit one charge per 600 s. Of the two charges spent, one is back
                // after 700 s, and the other is 100 s in with 500 s left.
                run.Type("UpdatableManager AddTime 700");
                Assert.Equal(2, trap.Charges);
                Assert.Equal(500, trap.CalculateRemainingSecondsToFullyRecharge());
                // Nothing was paid: both came back with time alone.
                Assert.Equal(0, Wallet(Currency.PremiumCurrency).Value);
            }
        }

        /// <summary>
        /// OnDefenderAssigned fires for the room a defender leaves as well as the one it takes.
        /// Guard(0,2) logs imp00. Guard(2,2) moves the imp, logging imp00 then imp02. Guard(2,3)
        /// puts the archer in room 2, logging the displaced imp02 and then goblin_archer02.
        /// </summary>
        [Fact]
        public void MovingADefenderFreesItsRoomAndTakingAnOccupiedRoomDisplacesItsDefender()
        {
            using (var run = new GameRun())
            {
                var imp = Monster("imp");
                var archer = Monster("goblin_archer");
                imp.Adopt();
                archer.Adopt();
                var setup = Setup(DefenseSetupType.OwnAuditDefense);
                var rooms = new List<string>();
                App.Get<DefenseSetupManager>().OnDefenderAssigned += (d, e, r) => rooms.Add(d.Id + e + r);
                Guard(run, 0, 2);
                Guard(run, 2, 2);
                // Item 3 is the second owned monster in database order, the goblin archer, which
                // displaces the imp from room 2.
                Guard(run, 2, 3);
                Assert.Equal(new[] { "imp00", "imp00", "imp02", "imp02", "goblin_archer02" }, rooms);
                Assert.Null(setup.GetAssignedDefender(0, 0));
                Assert.False(imp.IsAssigned());
                Assert.Equal(new[] { archer }, setup.Defenders);
                // With only the archer left in the setup, environment 0 reports it as its avatar
                // monster.
                Assert.Equal("goblin_archer", App.Get<CharacterManager>().GetAvatarMonsterID(0));

                // Switching the active setup to PvP leaves the archer unassigned there. The audit
                // setup still saves it with rm 2.
                App.Get<DefenseSetupManager>().ChangeActiveSetupType(DefenseSetupType.OwnPvPDefense);
                Assert.True(App.Get<CharacterManager>().InPvPDefenseSetup);
                Assert.False(archer.IsAssigned());
                List<AppServer.Monster> monsters;
                setup.SaveCharactersForUserState(out monsters);
                Assert.Equal(2, monsters[0].rm);
            }
        }

        /// <summary>
        /// Loading a remote user state swaps in its monsters, trap levels and relics. The ogre
        /// stands at location 1, room 2, at level 3, and war_drum at level 2 gives a 1.5 tap
        /// multiplier. The three restore/unload calls, plus setting the setup type back, return the
        /// local state: the imp owned, the ogre and boulder not, and the multiplier back at 1.
        /// </summary>
        [Fact]
        public void ARemoteDungeonReplacesMonstersTrapsAndArtifactsUntilTheLocalOneIsRestored()
        {
            using (var run = new GameRun())
            {
                var imp = Monster("imp");
                imp.Adopt();
                var remote = new AppServer.UserState
                {
                    mon = new List<AppServer.Monster> { new AppServer.Monster { id = "ogre", lvl = 3, loc = 1, rm = 2 } },
                    tra = new List<AppServer.Trap> { new AppServer.Trap { id = "boulder", lvl = 2, loc = 1, rm = 2 } },
                    rel = new List<AppServer.Relic> { new AppServer.Relic { id = "war_drum", lvl = 2 } }
                };
                var characters = App.Get<CharacterManager>();
                var manager = App.Get<DefenseSetupManager>();
                Assert.True(characters.MonstersAreValid(remote));

                manager.ChangeActiveSetupType(DefenseSetupType.OpponentPvPDefense);
                // The local profile is saved before the remote loads replace it.
                characters.SaveProfile();
                characters.LoadRemoteDungeon(remote);
                Setup(DefenseSetupType.OpponentPvPDefense).LoadRemoteDungeon(remote);
                Assert.True(App.Get<ArtifactManager>().LoadRemoteDungeon(remote));
                Assert.False(characters.InOwnDungeon);
                Assert.False(imp.IsOwned);
                Assert.Same(Monster("ogre"), characters.GetDefender(1, 2));
                Assert.Equal(3, Monster("ogre").Level);
                Assert.Equal(2, TrapById("boulder").Level);
                Assert.Equal(1.5f, App.Get<CharacterEffectManager>().GlobalTapDamageMultiplier(true), 4);

                App.Get<ArtifactManager>().RestoreLocalDungeon();
                characters.RestoreLocalDungeon();
                Setup(DefenseSetupType.OpponentPvPDefense).UnloadRemoteDungeon();
                manager.ChangeActiveSetupType(DefenseSetupType.OwnAuditDefense);
                Assert.True(imp.IsOwned);
                Assert.False(Monster("ogre").IsOwned);
                Assert.False(TrapById("boulder").IsOwned);
                Assert.Equal(1f, App.Get<CharacterEffectManager>().GlobalTapDamageMultiplier(true));

                // With unknown ids, validation fails and the artifact load refuses.
                // RestoreLocalDungeon is still called after the failed load.
                remote.mon[0].id = "unknown";
                remote.rel[0].id = "unknown";
                Assert.False(characters.MonstersAreValid(remote));
                Assert.False(App.Get<ArtifactManager>().LoadRemoteDungeon(remote));
                App.Get<ArtifactManager>().RestoreLocalDungeon();
            }
        }

        /// <summary>
        /// At level 1, war_drum gives a 1.25 tap multiplier with the flag true, nothing with it
        /// false, and nothing per room. treasure_map levels twice and refuses a third time.
        /// golden_idol, never unlocked, can't be levelled. Artifacts also add 15 to the audit
        /// dollars and 0 in PvP, and exactly two are owned.
        /// </summary>
        [Fact]
        public void ArtifactEffectsMultiplyTapsInTheirOwnDungeonAndAddToTheDollarsPerAudit()
        {
            using (var run = new GameRun())
            {
                var artifacts = App.Get<ArtifactManager>();
                var effects = App.Get<CharacterEffectManager>();
                artifacts.UnlockArtifact(artifacts.GetArtifactByID("war_drum"));
                var map = artifacts.GetArtifactByID("treasure_map");
                artifacts.UnlockArtifact(map);
                Assert.True(artifacts.LevelArtifact(map));
                Assert.True(artifacts.LevelArtifact(map));
                Assert.False(artifacts.LevelArtifact(map));
                Assert.False(artifacts.LevelArtifact(artifacts.GetArtifactByID("golden_idol")));

                Assert.True(effects.HasGlobalTapDamageMultiplier(true));
                Assert.False(effects.HasGlobalTapDamageMultiplier(false));
                Assert.Equal(1.25f, effects.GlobalTapDamageMultiplier(true));
                Assert.Equal(1f, effects.RoomTapDamageMultiplier(0, 0));
                Assert.Equal(15f, effects.GlobalDungeonDollarsAddOn());
                Assert.Equal(0f, effects.GlobalDungeonDollarsAddOn(isPVP: true));
                Assert.Equal(2, artifacts.OwnedArtifacts.Count);
            }
        }

        [Fact]
        public void APokeCastsTheActiveSpellAndDamageOrHealingReachesTheMonster()
        {
            using (var run = new GameRun())
            {
                // The dragon guards the first of two rooms; the audit's raider (30 health) comes in before the dragon's first shot lands.
                Wallet(Currency.SoftCurrency).Add(2000, EconomyTracking.Context.None);
                run.Type("TutorialManager Skip", "EnvironmentManager PurchaseRoom 0", "EnvironmentManager PurchaseRoom 1");
                var dragon = Monster("dragon");
                dragon.Adopt();
                Guard(run, 0, 2);
                run.Type("AuditManager StartAudit 0", "wait 0.05");
                // The first living raider is read just after the audit starts.
                var raider = App.RaidManager.GetCurrentAudit().RaidingParty.AliveRaiders[0];
                var hurt = new List<int>();
                dragon.Hurt += info => hurt.Add(info.Amount);
                int health = raider.Health;
                // A tap casts the dragon's active spell: 18 damage at once, then a stun after 0.6
                // s of spell time.
                dragon.OnTap();
                Assert.Equal(health - 18, raider.Health);
                dragon.ActiveSpell.UpdateTime(0.6);
                Assert.True(raider.IsStunned);
                // The imp is neither adopted nor guarding, so its spell has nothing running.
                Assert.False(Monster("imp").ActiveSpell.HasOngoingEffects());

                health = dragon.Health;
                // Tap damage is taken and Heal restores: 100 taken and 30 back leaves the dragon
                // 70 down.
                dragon.Damage(new DamageInfo(100, DamageType.Tap));
                dragon.Damage(new DamageInfo(30, DamageType.Heal));
                Assert.Equal(health - 70, dragon.Health);
                // 500 raider damage kills the dragon, and a heal afterwards leaves health at 0.
                // Hurt still reports all four amounts, including that heal.
                dragon.Damage(new DamageInfo(500, DamageType.Raider));
                dragon.Damage(new DamageInfo(30, DamageType.Heal));
                Assert.Equal(0, dragon.Health);
                Assert.Equal(new[] { 100, 30, 500, 30 }, hurt);
            }
        }

        /// <summary>
        /// The dead imp and the empty trap are saved before the restart. After it, the room still
        /// shows Revive, and gems added after the restart pay for both purchases.
        /// </summary>
        [Fact]
        public void AfterARestartTheRoomStillOffersItsSavedDefendersReviveAndItsTrapsRecharge()
        {
            var run = new GameRun();
            var imp = Monster("imp");
            imp.Adopt();
            run.Type("EnvironmentManager PurchaseRoom 0");
            Guard(run, 0, 2);
            var trap = PlaceSpikePit(run);
            imp.ApplyDamage(imp.MaxHealth);
            while (trap.UseCharge()) { }
            using (run = run.Restart())
            {
                Wallet(Currency.PremiumCurrency).Add(100, EconomyTracking.Context.None);
                Assert.True(GameObject.Find("Room0").transform.Find("Revive").gameObject.activeSelf);
                run.Type("Room0 _PurchaseRevive", "Room0 _PurchaseTrapRecharge");
                Assert.True(Monster("imp").IsAlive());
                Assert.Equal(3, TrapById("spike_pit").Charges);
            }
        }
    }
}
