/*
 * Checks player levels, their perk spells, and the spell factory and formatter. Perks are judged
 * by the total online output per second reported by CurrencyGeneratorManager. Tests buy room 0 so
 * there is output to scale, add XP, wait game time and read the result: 1.1 with only the level 2
 * gold perk, and 1.1 × 1.3 once the level 3 speed perk has waited out its delay. Several tests
 * restart the run to prove that the XP, level and perk timers come back from storage.
 */
using Clicker.Core;
using MelriLor.Core.Storage;
using Xunit;

namespace Game.Tests
{
    public class SpellTests
    {
        /// <summary>
        /// Total multiplied output per second for AllOnline, which the active perks scale.
        /// </summary>
        static double Output()
        {
            return App.Get<CurrencyGeneratorManager>().CalculateTotalMultipliedOutputPerSecond(MultiplierTypes.AllOnline);
        }

        [Fact]
        public void GainingXpLevelsUpByTheTableSavesUnderPlAndTheNextStartRestoresLevelAndPerks()
        {
            var run = new GameRun();
            var playerLevel = App.Get<PlayerLevel>();
            run.Type("EnvironmentManager PurchaseRoom 0", "PlayerLevel AddXP 250", "wait 1");
            int unspent, required;
            // With 250 XP, 100 buys level 2 and leaves 150 unspent toward the 200 that level 3
            // needs, so level 3 starts at 300 total.
            Assert.Equal(2, playerLevel.DetermineLevel(out unspent, out required));
            Assert.Equal(150, unspent);
            Assert.Equal(200, required);
            Assert.True(playerLevel.Perks[0].Spell.HasOngoingEffects());
            Assert.False(playerLevel.Perks[1].Spell.HasOngoingEffects());
            Assert.Equal(1.1, Output(), 4);
            DictionaryValue saved;
            // The player level is stored under the pl key as total XP, not as a level.
            Assert.True(KeyValueStorage.TryGetKeyValue("pl", out saved));
            Assert.Equal(250, saved.Get<int>("xp"));

            run = run.Restart();
            using (run)
            {
                playerLevel = App.Get<PlayerLevel>();
                Assert.Equal(250, playerLevel.TotalXP);
                Assert.Equal(2, playerLevel.DetermineLevel());
                Assert.True(playerLevel.Perks[0].Spell.HasOngoingEffects());
                Assert.Equal(1.1, Output(), 4);
                // This brings the total to 1,250 XP, which reaches level 4, where required comes
                // back as 0.
                playerLevel.AddXP(1000);
                Assert.Equal(4, playerLevel.DetermineLevel(out unspent, out required));
                Assert.Equal(0, required);
            }
        }

        [Fact]
        public void AnActivePerkActsOnceItsDelayHasPassedAndStopsWhenTheLevelDropsBelowIt()
        {
            using (var run = new GameRun())
            {
                var playerLevel = App.Get<PlayerLevel>();
                run.Type("EnvironmentManager PurchaseRoom 0", "PlayerLevel AddXP 300");
                // 300 XP is exactly the level 3 threshold; the speed perk is unlocked but has not
                // acted yet, so only the gold perk's 1.1 applies.
                Assert.Equal(3, playerLevel.DetermineLevel());
                Assert.Equal(1.1, Output(), 4);
                run.Type("wait 2.5");
                // The level 2 speed perk: 0.25 grown by 0.2 per level above 1, on top of the gold perk.
                Assert.Equal(1.1 * 1.3, Output(), 4);

                // Dropping to 200 XP falls back to level 2: the speed perk ends at once while the
                // gold perk keeps its 1.1.
                playerLevel.AddXP(-100);
                Assert.False(playerLevel.Perks[1].Spell.HasOngoingEffects());
                Assert.Equal(1.1, Output(), 4);
            }
        }

        [Fact]
        public void APerkStillWaitingOutItsDelayKeepsTheTimeLeftOverARestart()
        {
            var run = new GameRun();
            // The run restarts 1.2 s into the 2 s delay; the later 1 s wait only reaches 2.2 s if
            // the remaining 0.8 s was saved, and a delay counted again from zero would fall short.
            run.Type("EnvironmentManager PurchaseRoom 0", "PlayerLevel AddXP 300", "wait 1.2");
            Assert.Equal(1.1, Output(), 4);
            run = run.Restart();
            using (run)
            {
                Assert.Equal(1.1, Output(), 4);
                run.Type("wait 1");
                Assert.Equal(1.1 * 1.3, Output(), 4);
            }
        }

        [Fact]
        public void ASpellsDescriptionShowsItsLevelledValuesTimesAndCooldown()
        {
            using (var run = new GameRun())
            {
                var spells = App.Get<CharacterManager>().SpellDatabase;
                var speedPerk = App.Get<PlayerLevel>().Perks[1];
                // Placeholder {0} gives the percent, {3} the delay and {8} the cooldown; a perk
                // with no cooldown prints 0s.
                Assert.Equal("30% faster after 2.0s, every 0s",
                    SpellFormatter.GetSpellDescription(speedPerk, spells.GetDefinitionByStringId("PERK_SPEED"), "{0}% faster after {3}, every {8}"));
                // For FIREBALL, {5}, {6} and {7} fill in 2.0s, 2.0s and 0.5s, and a 90 second
                // cooldown prints as 1m 30s.
                Assert.Equal("stuns 2.0s for 2.0s after 0.5s, every 1m 30s",
                    SpellFormatter.GetSpellDescription(new NonCharacterCaster(), spells.GetDefinitionByStringId("FIREBALL"), "stuns {5} for {6} after {7}, every {8}"));
                // A null definition yields a dash whatever the format.
                Assert.Equal("-", SpellFormatter.GetSpellDescription(speedPerk, null, "{0}"));
            }
        }

        [Fact]
        public void AGoldSpellPaysItsSecondsOfTheRoomsOutputAsItsDescriptionSays()
        {
            using (var run = new GameRun())
            {
                run.Type("EnvironmentManager PurchaseRoom 0", "PlayerLevel AddXP 100");
                var caster = new NonCharacterCaster();
                var goldRush = App.Get<CharacterManager>().SpellDatabase.GetDefinitionByStringId("GOLD_RUSH");
                // With room 0 bought and the level 2 gold perk active, {1} gives 33.00, and
                // casting must add exactly 33 to the soft-currency wallet.
                Assert.Equal("33.00", SpellFormatter.GetSpellDescription(caster, goldRush, "{1}"));
                var wallet = Profile.Instance.GetWallet(Currency.SoftCurrency);
                double before = wallet.Value;
                SpellFactory.CreateFromDefinitionID(caster, "GOLD_RUSH").PlayerCast();
                Assert.Equal(before + 33, wallet.Value, 4);
            }
        }

        [Fact]
        public void SpellsWithoutACasterOrAKnownIdNeverCastNorSave()
        {
            using (var run = new GameRun())
            {
                var spells = new[]
                {
                    SpellFactory.CreateFromDefinitionID(null, "FIREBALL"),
                    SpellFactory.CreateFromDefinitionID(new NonCharacterCaster(), string.Empty),
                    SpellFactory.CreateFromDefinitionID(new NonCharacterCaster(), "NO_SUCH_SPELL"),
                };
                foreach (var spell in spells)
                {
                    // Every lifecycle call must do nothing harmful on a spell built without a
                    // caster, with an empty id or with an unknown id; none of them may start
                    // effects or offer a profile to save.
                    spell.PlayerCast();
                    spell.OnTimer();
                    spell.UpdateTime(1);
                    spell.LoadProfile(null);
                    Assert.False(spell.HasOngoingEffects());
                    Assert.False(spell.CanSaveProfile());
                }
                // The unknown id is logged by name.
                Assert.Contains(run.Log, l => l.Contains("NO_SUCH_SPELL"));
            }
        }

        [Fact]
        public void TheLevelPopupShowsTheLevelTheXpTowardsTheNextAndEachLevelsPerk()
        {
            using (var run = new GameRun())
            {
                // 130 XP is level 2 with 30 of the 200 needed for level 3, which the popup shows
                // as 30/200 beside the level_2 emblem and one line per level's perk.
                run.Type("TutorialManager Skip", "PlayerLevel AddXP 130", "SceneTransitionManager ShowPopup PlayerLevel", "wait 1.5");
                var details = UnityEngine.GameObject.Find("PlayerLevelDetails").transform;
                Assert.Equal("level_2", details.Find("Emblem").GetComponent<UnityEngine.UI.Image>().sprite.name);
                Assert.Equal(new[] { "30/200", "Level 2: Rooms earn 10% more gold.", "Level 3: Rooms earn 30% faster." },
                    System.Linq.Enumerable.Select(details.GetComponentsInChildren<UnityEngine.UI.Text>(), text => text.text));
            }
        }

        [Fact]
        public void CastingASpellCardShowsItsEffectsVisualInTheRoomItWasCastInUntilTheEffectEnds()
        {
            using (var run = new GameRun())
            {
                var card = (SpellCard)App.Get<SpellCardManager>().GetCollectableById("SC_FIREBALL");
                card.Adopt();
                card.CastSpell();
                // The stun begins after 0.5 s and lasts 2 s; its visual stands in the room cast in.
                run.Type("wait 1");
                var visual = UnityEngine.Object.FindObjectOfType<AnimatedSpellVisual>();
                // The visual targets the location GetLocation(0, 0) returns and is parented under
                // floor 0's raid locators.
                Assert.Same(FloorSpellLocations.GetLocation(0, 0), visual.Target);
                Assert.Same(EnvironmentManager.GetFloor(0).RaidLocators.transform, visual.transform.parent);
                // Two more seconds bring the run to 3 s, past the 0.5 s delay plus the 2 s stun,
                // so the visual must be gone.
                run.Type("wait 2");
                Assert.Null(UnityEngine.Object.FindObjectOfType<AnimatedSpellVisual>());
            }
        }
    }
}
