using MelriLor.Core.Storage;
using Xunit;

namespace Game.Tests
{
    public class SpellTests
    {
        static float TapMultiplier()
        {
            return SpellEffects.Multiplier(d => d.TapDamageMultiplier);
        }

        [Fact]
        public void GainingXpLevelsUpByTheTableSavesUnderPlAndTheNextStartRestoresLevelAndPerks()
        {
            var run = new GameRun();
            var playerLevel = App.Get<PlayerLevel>();
            run.Type("PlayerLevel AddXP 250", "wait 1");
            int unspent, required;
            Assert.Equal(2, playerLevel.DetermineLevel(out unspent, out required));
            Assert.Equal(150, unspent);
            Assert.Equal(200, required);
            Assert.True(playerLevel.Perks[0].Spell.HasOngoingEffects());
            Assert.False(playerLevel.Perks[1].Spell.HasOngoingEffects());
            Assert.Equal(1.1f, SpellEffects.Multiplier(d => d.GoldProductionMultiplier), 4);
            DictionaryValue saved;
            Assert.True(KeyValueStorage.TryGetKeyValue("pl", out saved));
            Assert.Equal(250, saved.Get<int>("xp"));

            run = run.Restart();
            using (run)
            {
                playerLevel = App.Get<PlayerLevel>();
                Assert.Equal(250, playerLevel.TotalXP);
                Assert.Equal(2, playerLevel.DetermineLevel());
                Assert.True(playerLevel.Perks[0].Spell.HasOngoingEffects());
                Assert.Equal(1.1f, SpellEffects.Multiplier(d => d.GoldProductionMultiplier), 4);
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
                run.Type("PlayerLevel AddXP 300");
                Assert.Equal(3, playerLevel.DetermineLevel());
                Assert.Equal(1f, TapMultiplier());
                run.Type("wait 2.5");
                // Level 2 spell: 0.25 grown by 0.2 per level above 1.
                Assert.Equal(1.3f, TapMultiplier(), 4);

                playerLevel.AddXP(-100);
                Assert.False(playerLevel.Perks[1].Spell.HasOngoingEffects());
                Assert.Equal(1f, TapMultiplier());
                Assert.True(playerLevel.Perks[0].Spell.HasOngoingEffects());
            }
        }

        [Fact]
        public void APerkStillWaitingOutItsDelayKeepsTheTimeLeftOverARestart()
        {
            var run = new GameRun();
            run.Type("PlayerLevel AddXP 300", "wait 1.2");
            Assert.Equal(1f, TapMultiplier());
            run = run.Restart();
            using (run)
            {
                Assert.Equal(1f, TapMultiplier());
                run.Type("wait 1");
                Assert.Equal(1.3f, TapMultiplier(), 4);
            }
        }

        [Fact]
        public void ASpellCastsOnlyOnItsTriggerAndOffCooldownAndItsTimedEffectEnds()
        {
            using (var run = new GameRun())
            {
                var caster = new NonCharacterCaster();
                var fireball = SpellFactory.CreateFromDefinitionID(caster, "FIREBALL");
                fireball.OnTimer();
                Assert.False(fireball.HasOngoingEffects());
                fireball.PlayerCast();
                // The nuke is applied at once; the stun waits 0.5 s, then lasts 2 s.
                Assert.True(fireball.HasOngoingEffects());
                fireball.UpdateTime(2.4);
                Assert.True(fireball.HasOngoingEffects());
                fireball.UpdateTime(0.2);
                Assert.False(fireball.HasOngoingEffects());
                fireball.PlayerCast();
                Assert.False(fireball.HasOngoingEffects());
                fireball.UpdateTime(90);
                fireball.PlayerCast();
                Assert.True(fireball.HasOngoingEffects());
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
                    spell.PlayerCast();
                    spell.OnTimer();
                    spell.UpdateTime(1);
                    spell.LoadProfile(null);
                    Assert.False(spell.HasOngoingEffects());
                    Assert.False(spell.CanSaveProfile());
                }
                Assert.Contains(run.Log, l => l.Contains("NO_SUCH_SPELL"));
            }
        }
    }
}
