using System;
using System.Collections.Generic;
using System.Linq;
using AppServer;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// PvP keys, stars and event data against the server stand-in, started in-process.
    /// </summary>
    public sealed class PvPTests : ServerTests
    {
        static T Done<T>(GameRun run, T operation) where T : BasicAsyncOperation
        {
            for (int i = 0; i < 30 && !operation.IsDone; i++) run.Type("wait 0.1");
            return operation;
        }

        /// <summary>Matchmakes as PVPAttackRaidManager does, handing the reply's energy timer on.</summary>
        static void Matchmake(GameRun run)
        {
            var energy = App.Get<EnergyManager>();
            var operation = Done(run, App.OnlineServiceManager.GetService<EventService>().GetOpponents(5, energy.CooldownSeconds, 600));
            energy.ParseEnergyRequest(operation.Request);
        }

        /// <summary>Stars won turn into keys and attack stars, as LeaderboardEventManager.UpdateEnergyAndKeys does.</summary>
        static void WinStars(int stars)
        {
            var energy = App.Get<EnergyManager>();
            if (energy.CanEarnMoreKeys())
            {
                energy.AddKeys(stars);
                App.Get<StarManager>().AttackStarWallet.Add(stars, EconomyTracking.Context.PvP_Attack, "5");
            }
        }

        void MoveClocks(TimeSpan offset)
        {
            m_server.ClockOffset = offset;
            DKCTime.SyncServerTime(DateTime.UtcNow + offset);
        }

        [Fact]
        public void StarsEarnKeysUpToTheMaximumThenTheTimerRunsAcrossARestartAndItsEndLetsKeysBeEarnedAgain()
        {
            var run = Start();
            Matchmake(run);
            var energy = App.Get<EnergyManager>();
            Assert.InRange(energy.TimeRemaining, energy.CooldownSeconds - 5, energy.CooldownSeconds);
            for (int raid = 0; raid < 10; raid++) WinStars(6);
            Assert.True(energy.HasEarnedMaxKeys);
            Assert.Equal(0, energy.KeysRemaining);
            Assert.Equal(18, App.Get<StarManager>().AttackStarWallet.Value);

            using (run = Start(run.Restart()))
            {
                energy = App.Get<EnergyManager>();
                Assert.False(energy.CanEarnMoreKeys());
                Assert.True(energy.IsTimerActive);
                Assert.Equal(18, App.Get<StarManager>().AttackStarWallet.Value);
                int expired = 0;
                energy.EnergyTimerExpired += () => expired++;

                MoveClocks(TimeSpan.FromSeconds(energy.CooldownSeconds + 1));
                run.Type("wait 0.1");
                Assert.Equal(1, expired);
                Assert.True(energy.CanEarnMoreKeys());
                Assert.Equal(0, energy.KeysEarned);
                WinStars(6);
                Assert.Equal(6, energy.KeysEarned);
            }
        }

        [Fact]
        public void ResettingTheKeyTimerSpendsGemsOnlyWhenTheServerResetsAndNeedsEnoughGems()
        {
            using (var run = Start())
            {
                Matchmake(run);
                WinStars(6);
                var energy = App.Get<EnergyManager>();
                var gems = Profile.Instance.GetWallet(Currency.PremiumCurrency);
                gems.Add(energy.RefillCost + 10);

                // The popup's reset button asks the server, spends the gems and closes.
                var popup = ShowEnergyPurchase(run);
                popup._ResetButtonPressed();
                run.Type("wait 0.5");
                Assert.Equal(EnergyPurchasePopup.Result.Purchase, popup.PopupResult);
                Assert.Equal(10, gems.Value);
                Assert.False(energy.IsTimerActive);
                Assert.Equal(0, energy.KeysEarned);
                Assert.Equal(PopupType.None, App.SceneManager.CurrentPopupType);

                // The next raid starts a new period, which 10 gems cannot end.
                Matchmake(run);
                Assert.True(energy.IsTimerActive);
                ShowEnergyPurchase(run)._ResetButtonPressed();
                run.Type("wait 0.1");
                Assert.Equal(PopupType.NotEnoughGems, App.SceneManager.CurrentPopupType);
                Assert.True(energy.IsTimerActive);
                Assert.Equal(10, gems.Value);
            }
        }

        [Fact]
        public void TheHubShowsTheKeysStillToFindAndTheirTimerWhoseTapOpensTheResetPopup()
        {
            using (var run = Start())
            {
                Matchmake(run);
                WinStars(6);
                run.Type("SceneTransitionManager ShowPopup PvPHub", "wait 1.5");
                Transform bar = GameObject.Find("RaidingBar").transform;
                Assert.Equal("9", bar.Find("Quantity").GetComponent<UnityEngine.UI.Text>().text);
                Assert.True(bar.Find("Timer").gameObject.activeSelf);
                run.Type("RaidingBar _ButtonPressed", "wait 0.1");
                Assert.NotNull(App.SceneManager.GetCurrentPopup<EnergyPurchasePopup>());
            }
        }

        [Fact]
        public void FindingTheLastKeyShowsTheBonusWhoseCollectionGivesStarsAndXP()
        {
            using (var run = Start())
            {
                run.Type("LeaderboardEventManager UpdateEnergyAndKeys 15", "wait 0.2");
                Assert.Equal("+5", GameObject.Find("Quantity").GetComponent<UnityEngine.UI.Text>().text);
                run.Type("EnergyBonusPopup _CollectButtonPressed", "wait 0.2");
                Assert.Equal(20, App.Get<StarManager>().AttackStarWallet.Value);
                Assert.Equal(20, App.Get<PlayerLevel>().TotalXP);
                Assert.True(App.Get<EnergyManager>().HasCollectedBonus);
            }
        }

        static EnergyPurchasePopup ShowEnergyPurchase(GameRun run)
        {
            App.SceneManager.ShowPopup(PopupType.EnergyPurchase);
            run.Type("wait 0.1");
            return App.SceneManager.GetCurrentPopup<EnergyPurchasePopup>();
        }

        [Fact]
        public void EventDataFromTheServerGivesThePlayersRankAndTier()
        {
            // An event that has just ended, whose results the backend announces to those ranked in it.
            m_server.AddEvent(5, "Past", m_server.Now - 7200, m_server.Now - 60);
            using (var rival = Start())
            {
                Done(rival, App.OnlineServiceManager.GetService<EventService>().UpdateScore(5, 1, 40, 1, 600, 500, 3, 2, 3, 2, 0, "doof"));
            }
            using (var run = Start())
            {
                Done(run, App.OnlineServiceManager.GetService<EventService>().UpdateScore(5, 1, 10, 1, 600, 500, 3, 2, 3, 2, 0, "doof"));
                // The refresh brings the result message; LeaderboardEventManager then asks /2/event
                // and builds the TopEmployeeEvent and the TopEmployeeResult from its answer.
                run.Type("OnlineServiceManager RefreshServicesImmediately", "wait 0.5");
                var result = Assert.Single(App.Get<LeaderboardEventManager>().PendingEventRewards);
                TopEmployeeEvent lbEvent = result.Event;
                Assert.Equal(5, lbEvent.ID);
                Assert.Equal(new long[] { 40, 10 }, lbEvent.LeaderboardEntries.Select(e => e.score));
                Assert.Equal(4, lbEvent.Tiers.Count);
                Assert.Equal(2, result.UserScore.rank);
                Assert.Equal(2, result.UserScore.Tier);
                Assert.Equal(new long[] { 40, 10 }, result.TopScores.Select(e => e.score));
                Assert.Equal("leaderboard_tier_2", result.FinalReward.ChestID);
            }
        }

        [Fact]
        public void ARaidInARunningPeriodKeepsItsEndAndAServerEndAlreadyPassedFinishesIt()
        {
            using (var run = Start())
            {
                var energy = App.Get<EnergyManager>();
                var events = App.OnlineServiceManager.GetService<EventService>();
                // With no timer the reset is free.
                Assert.True(energy.CanAffordEnergyReset(new MelriLor.Core.Wallet()));
                Matchmake(run);
                WinStars(3);
                MoveClocks(TimeSpan.FromMinutes(10));
                Matchmake(run);
                Assert.InRange(energy.TimeRemaining, energy.CooldownSeconds - 605, energy.CooldownSeconds - 595);

                // A reply without energy leaves the timer; one whose end has passed ends the period.
                energy.ParseEnergyRequest(Done(run, events.UpdateScore(5, 1, 10, 1, 600, 500, 3, 2, 3, 2, 0, "doof")).Request);
                Assert.Equal(3, energy.KeysEarned);
                Done(run, events.ResetEnergy());
                energy.ParseEnergyRequest(Done(run, events.RefreshEvents(new List<long> { 5 })).Request);
                Assert.False(energy.IsTimerActive);
                Assert.Equal(0, energy.KeysEarned);
            }
        }

        [Fact]
        public void OpeningAStarChestClearsItsStarsButKeepsTheAwaitedTierAcrossARestart()
        {
            var unlock = new DateTime(2030, 1, 2, 3, 4, 5, DateTimeKind.Utc);
            var run = Start();
            var attack = App.Get<StarManager>().AttackStarWallet;
            attack.Add(12, EconomyTracking.Context.PvP_Attack, "5");
            attack.AnticipatingChestForTier = 2;
            attack.Clear(unlock);
            Assert.False(App.Get<StarManager>().DefenseStarWallet.Spend(1));
            using (run = Start(run.Restart()))
            {
                attack = App.Get<StarManager>().AttackStarWallet;
                Assert.Equal(0, attack.Value);
                Assert.Equal(2, attack.AnticipatingChestForTier);
                Assert.Equal(unlock, attack.UnlockDate);
            }
        }

        [Fact]
        public void RanksPastTheLastBoundFallInTheBottomTierAndATrailingFinalRewardIsSetApart()
        {
            var data = (IDictionary<string, object>)MiniJSON.Json.Deserialize(@"{""id"": 7, ""ets"": 1900000000, ""n"": ""Week"",
                ""t"": [{""tier"": 1, ""min_rank"": 1, ""max_rank"": 3}, {""tier"": 2, ""min_rank"": 4}],
                ""dr"": {""next_ts"": 1800000000, ""unclaimed"": [{""day"": 1, ""chest_id"": ""a"", ""tier"": 2}, {""day"": 7, ""chest_id"": ""b"", ""tier"": 2, ""final"": true}]}}");
            var lbEvent = new TopEmployeeEvent();
            lbEvent.ParseEventData(EventData.Parse(data));
            Assert.Equal(1900000000, lbEvent.EventEndTimestamp);
            Assert.Equal(1, lbEvent.GetTierForRank(3).Tier);
            Assert.True(lbEvent.GetTierForRank(5000).IsBottomTier);
            Assert.Null(lbEvent.GetTierForRank(0));
            Assert.Equal("b", lbEvent.UnclaimedFinalReward.ChestID);
            Assert.Equal("a", lbEvent.UnclaimedDailyRewards.Single().ChestID);
            Assert.Equal(1800000000, lbEvent.NextDailyRewardsTimestamp);
        }

        static string Monsters()
        {
            return string.Join(" ", App.Get<CharacterManager>().Defenders.Select(d => d.Id + (d.IsOwned ? "+" : "-") + d.Level + "/" + d.Health));
        }

        [Fact]
        public void RaidsOnBotsAndAQuitMidRaidLeaveThePlayersMonstersAsTheyWere()
        {
            var run = Start();
            App.Get<CharacterManager>().GetDefenderByStringId("dragon").Adopt();
            App.Get<CharacterManager>().GetDefenderByStringId("imp").Adopt();
            string before = Monsters();
            // The practice bots' imps stand in the player's imp (the second bot's at level 2); the second raid is quit.
            string[] raid = { "SceneTransitionManager ShowPopup PvPHub", "wait 0.5", "PvPHubPopup StartRaidClicked", "RaiderPickerItem(Clone)#1 Select",
                "AttackerPicker AssignPressed", "PvPHubPopup RaiderPickerReadyClicked", "wait 4", "RaidManager SpawnNextPvPRaider", "wait 1" };
            run.Type(raid);
            run.Type("wait 20", "AttackResultsPopup CloseNow", "wait 1");
            Assert.Equal(before, Monsters());
            run.Type(raid);
            using (run = Start(run.Restart()))
            {
                Assert.Equal(before, Monsters());
            }
        }

        [Fact]
        public void APvPDefenceArrangedOnItsScreenIsUploadedAtDoneRaidedByAnotherPlayerAndItsResultsCollected()
        {
            var defender = Start();
            App.Get<CharacterManager>().GetDefenderByStringId("dragon").Adopt();
            defender.Type("EnvironmentManager PurchaseRoom 0", "DefenseSetupManager ChangeActiveSetupType OwnPvPDefense");
            CollectionTests.Guard(defender, 0, 2);
            defender.Type("PVPDefenseSetupUI DoneClicked", "wait 0.5");
            defender.Dispose();
            // Two whose unknown monster drops them from the match-ups, so the one left near the dragon's power is the player.
            for (int i = 0; i < 2; i++) m_server.AddPlayer("Gone", "{\"def_pow\": 70, \"mon\": [{\"id\": \"gone\"}]}");
            using (var attacker = Start())
            {
                App.Get<CharacterManager>().GetDefenderByStringId("dragon").Adopt();
                attacker.Type("PVPAttackRaidManager SkipBots", "SceneTransitionManager ShowPopup PvPHub", "wait 0.5", "PvPHubPopup StartRaidClicked",
                    "RaiderPickerItem(Clone)#1 Select", "AttackerPicker AssignPressed", "PvPHubPopup RaiderPickerReadyClicked", "wait 4", "RaidManager SpawnNextPvPRaider", "wait 60", "AttackResultsPopup CloseNow", "wait 1");
            }
            using (var run = Start(new GameRun(defender.SaveFolder)))
            {
                var result = Assert.Single(App.Get<LeaderboardEventManager>().UnreadDefenseResults);
                Assert.Equal("Player1003", result.AttackerAlias);
                run.Type("SceneTransitionManager ShowPopup PvPDefenseResults", "wait 0.2", "DefenseResultsPopup Close", "wait 0.2");
                Assert.Equal(result.GetScore(), App.Get<StarManager>().DefenseStarWallet.Value);
            }
        }

        [Fact]
        public void TheRaidingBarsTimerSaysWhenNewKeysCome()
        {
            using (var run = Start())
            {
                Matchmake(run);
                WinStars(6);
                run.Type("SceneTransitionManager ShowPopup PvPHub", "wait 1.5");
                Assert.Matches(@"^New keys in \d", GameObject.Find("RaidingBar").transform.Find("Timer/Text").GetComponent<UnityEngine.UI.Text>().text);
            }
        }

        [Fact]
        public void AssigningOnThePickerBeforeAnythingIsShownDoesNothing()
        {
            using (var run = Start())
            {
                run.Type("SceneTransitionManager ShowPopup PvPHub", "wait 0.5", "PvPHubPopup StartRaidClicked", "AttackerPicker AssignPressed", "SpellCards AssignPressed");
                Assert.DoesNotContain(run.Log, line => line.Contains("AssignPressed failed"));
                Assert.Empty(App.Get<SpellCardManager>().PickedSpellCards);
            }
        }
    }
}
