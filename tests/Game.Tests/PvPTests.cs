using System;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// PvP keys and stars against the server stand-in, started in-process.
    /// </summary>
    public sealed class PvPTests : ServerTests
    {
        /// <summary>Raids through the hub with the dragon, which wins 3 stars and so 3 keys; the matchmaking starts the key timer.</summary>
        static void Raid(GameRun run)
        {
            // The dragon is adopted before the hub opens, so the raider picker that RaidFromTheHub
            // reads has a raider to offer.
            App.Get<CharacterManager>().GetDefenderByStringId("dragon").Adopt();
            run.RaidFromTheHub();
            // The 20 s wait lets the spawned raid end before its results popup is closed. The last
            // wait lets the close take effect.
            run.Type("RaidManager SpawnNextPvPRaider", "wait 20", "AttackResultsPopup CloseNow", "wait 1");
        }

        /// <summary>
        /// Looked up by name on each read, so after a restart it finds the bar of the game now
        /// running rather than one held from before.
        /// </summary>
        static Transform Bar { get { return GameObject.Find("RaidingBar").transform; } }
        static string KeysToFind { get { return Bar.Find("Quantity").GetComponent<UnityEngine.UI.Text>().text; } }

        [Fact]
        public void TheHubsBarShowsTheKeysStillToFindAndTheirTimerWhichRunsAcrossARestartAndWhoseEndLetsKeysBeEarnedAgain()
        {
            // This run is not in a using block: Restart disposes it and returns the run on the
            // same save folder.
            var run = Start();
            Raid(run);
            using (run = Start(run.Restart()))
            {
                run.Type("SceneTransitionManager ShowPopup PvPHub", "wait 1.5");
                // 15 keys after a reset, less the 3 won by the raid, leaves 12 to find, and the
                // figure survived the restart.
                Assert.Equal("12", KeysToFind);
                Assert.True(Bar.Find("Timer").gameObject.activeSelf);
                Assert.Matches(@"^New keys in \d", Bar.Find("Timer/Text").GetComponent<UnityEngine.UI.Text>().text);
                Assert.Equal(3, App.Get<StarManager>().AttackStarWallet.Value);
                var energy = App.Get<EnergyManager>();
                // Moving the server's clock and the game's synced time one second past the
                // cooldown ends the key timer without a real wait.
                m_server.ClockOffset = TimeSpan.FromSeconds(energy.CooldownSeconds + 1);
                DKCTime.SyncServerTime(DateTime.UtcNow + m_server.ClockOffset);
                // The wait lets the hub refresh, which puts the keys back to 15 and stops the
                // timer.
                run.Type("wait 2");
                Assert.Equal("15", KeysToFind);
                Assert.False(energy.IsTimerActive);
            }
        }

        [Fact]
        public void TheBarsTapOffersTheTimersResetWhichNeedsEnoughGemsThenSpendsThemAndEndsThePeriod()
        {
            using (var run = Start())
            {
                Raid(run);
                // Tapping the bar opens the purchase popup. Pressing reset with no gems opens
                // NotEnoughGems instead.
                run.Type("SceneTransitionManager ShowPopup PvPHub", "wait 1.5", "RaidingBar _ButtonPressed", "wait 0.1", "EnergyPurchasePopup _ResetButtonPressed", "wait 0.1");
                Assert.Equal(PopupType.NotEnoughGems, App.SceneManager.CurrentPopupType);
                var gems = Profile.Instance.GetWallet(Currency.PremiumCurrency);
                // Giving the refill cost plus 10 leaves exactly 10 gems after the reset, as
                // checked below.
                gems.Add(App.Get<EnergyManager>().RefillCost + 10);
                // Escape closes NotEnoughGems before reset is pressed again.
                run.Type("key Escape", "wait 0.1", "EnergyPurchasePopup _ResetButtonPressed", "wait 2");
                Assert.Equal(10, gems.Value);
                Assert.Equal("15", KeysToFind);
                Assert.False(Bar.Find("Timer").gameObject.activeSelf);
            }
        }

        [Fact]
        public void FindingTheLastKeyShowsTheBonusWhoseCollectionGivesStarsAndXP()
        {
            using (var run = Start())
            {
                // Setting the keys found to 15 makes the last key found, which opens the bonus.
                // Its Quantity is the first object of that name the scene finds.
                run.Type("LeaderboardEventManager UpdateEnergyAndKeys 15", "wait 0.2");
                Assert.Equal("+5", GameObject.Find("Quantity").GetComponent<UnityEngine.UI.Text>().text);
                run.Type("EnergyBonusPopup _CollectButtonPressed", "wait 0.2");
                Assert.Equal(20, App.Get<StarManager>().AttackStarWallet.Value);
                Assert.Equal(20, App.Get<PlayerLevel>().TotalXP);
                Assert.True(App.Get<EnergyManager>().HasCollectedBonus);
            }
        }

        /// <summary>
        /// Builds one token per defender, such as imp+2/ followed by its health, so a single string
        /// equality compares ownership, level and health together.
        /// </summary>
        static string Monsters()
        {
            return string.Join(" ", App.Get<CharacterManager>().Defenders.Select(d => d.Id + (d.IsOwned ? "+" : "-") + d.Level + "/" + d.Health));
        }

        [Fact]
        public void RaidsOnBotsAndAQuitMidRaidLeaveThePlayersMonstersAsTheyWere()
        {
            var run = Start();
            App.Get<CharacterManager>().GetDefenderByStringId("dragon").Adopt();
            var imp = App.Get<CharacterManager>().GetDefenderByStringId("imp");
            imp.Adopt();
            // The duplicates and 100 gold pay for the level-up below, which takes the imp to level
            // 2.
            imp.AddDuplicates(3);
            Profile.Instance.GetWallet(Currency.SoftCurrency).Add(100, EconomyTracking.Context.None);
            run.Type("SceneTransitionManager ShowPopup MonsterManagement", "wait 0.1", "MonsterCell(Clone)#1 Select", "MonsterInfoPanel OnLevelupClicked", "key Escape", "wait 0.1");
            // The snapshot is taken after the level-up, so only changes made by the raids can
            // break the comparisons.
            string before = Monsters();
            // The practice bot's imp stands in the player's imp; the raid ends within its 90 s; the second raid is quit.
            run.RaidFromTheHub();
            run.Type("RaidManager SpawnNextPvPRaider", "wait 1");
            // The imp raids at the player's own level, not at the bot's imp's.
            Assert.Equal("imp 2", string.Join(" ", App.Get<RaidManager>().GetCurrentPvPRaid().RaidingParty.AliveRaiders.Select(r => r.Definition.ID + " " + r.Level)));
            // 95 s outlasts the raid's 90 s limit.
            run.Type("wait 95", "AttackResultsPopup CloseNow", "wait 1");
            Assert.Equal(before, Monsters());
            run.RaidFromTheHub();
            run.Type("RaidManager SpawnNextPvPRaider", "wait 1");
            // The restart happens with the second raid still running, so the reload must not apply
            // anything from it.
            using (run = Start(run.Restart()))
            {
                Assert.Equal(before, Monsters());
            }
        }

        [Fact]
        public void ARaidStartedWhileTheServerIsDownAsksThreeTimesThenGoesBackToTheHub()
        {
            using (var run = Start())
            {
                App.Get<CharacterManager>().GetDefenderByStringId("dragon").Adopt();
                // With the server gone, each set_energy request fails with status 0. The raid
                // gives up after three tries and returns to the hub.
                m_server.Dispose();
                run.RaidFromTheHub();
                Assert.Equal(3, run.Log.Count(line => line.Contains("/dkc/event/set_energy\" Status: 0")));
                Assert.Equal(PVPAttackRaidManager.State.Nothing, App.Get<PVPAttackRaidManager>().CurrentState);
                Assert.Equal(PopupType.PvPHub, App.SceneManager.CurrentPopupOrSectionType);
            }
        }

        [Fact]
        public void APvPDefenceArrangedOnItsScreenIsUploadedAtDoneRaidedByAnotherPlayerAndItsResultsCollected()
        {
            // The defender's run stays outside a using block because its save folder is reopened
            // at the end.
            var defender = Start();
            App.Get<CharacterManager>().GetDefenderByStringId("dragon").Adopt();
            defender.Type("EnvironmentManager PurchaseRoom 0", "DefenseSetupManager ChangeActiveSetupType OwnPvPDefense");
            CollectionTests.Guard(defender, 0, 2);
            // Done uploads the defence. The defender then quits before the attacker's game starts.
            defender.Type("PVPDefenseSetupUI DoneClicked", "wait 0.5");
            defender.Dispose();
            // Two whose unknown monster drops them from the match-ups, so the one left near the dragon's power is the player.
            for (int i = 0; i < 2; i++) m_server.AddPlayer("Gone", "{\"def_pow\": 70, \"mon\": [{\"id\": \"gone\"}]}");
            using (var attacker = Start())
            {
                App.Get<CharacterManager>().GetDefenderByStringId("dragon").Adopt();
                // With bots skipped, the match-up comes from the server's players.
                attacker.Type("PVPAttackRaidManager SkipBots");
                attacker.RaidFromTheHub();
                attacker.Type("RaidManager SpawnNextPvPRaider", "wait 60", "AttackResultsPopup CloseNow", "wait 1");
            }
            // Reopening the defender's folder signs that player back in, so the attack's result
            // can come down.
            using (var run = Start(new GameRun(defender.SaveFolder)))
            {
                var result = Assert.Single(App.Get<LeaderboardEventManager>().UnreadDefenseResults);
                Assert.Equal("Player1003", result.AttackerAlias);
                run.Type("SceneTransitionManager ShowPopup PvPDefenseResults", "wait 0.2", "DefenseResultsPopup Close", "wait 0.2");
                // Closing the results popup adds that result's score to the defence stars.
                Assert.Equal(result.GetScore(), App.Get<StarManager>().DefenseStarWallet.Value);
            }
        }

        [Fact]
        public void AssigningOnThePickerBeforeAnythingIsShownDoesNothing()
        {
            using (var run = Start())
            {
                // Assign is pressed on both pickers before any item is selected.
                run.Type("SceneTransitionManager ShowPopup PvPHub", "wait 0.5", "PvPHubPopup StartRaidClicked", "AttackerPicker AssignPressed", "SpellCards AssignPressed");
                Assert.DoesNotContain(run.Log, line => line.Contains("AssignPressed failed"));
                Assert.Empty(App.Get<SpellCardManager>().PickedSpellCards);
            }
        }
    }
}
