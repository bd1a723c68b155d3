/*
 * Exercises online events and PvP with the server from ServerTests. Through m_server, tests add
 * players and messages and shift the server clock. Most server calls return async operations,
 * which Done polls. Several tests restart with Start(run.Restart()), or reopen a save folder after
 * another player has acted, to check what the server and the save keep. Leaderboard scores go in
 * through Score, as a raid's upload would, and chest screens that open along the way are closed by
 * RunClosingChests.
 */
using System;
using System.Collections.Generic;
using AppServer;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Online events and PvP against the server stand-in: the game server login, the event sync,
    /// attacks, the key chest, defence results and event rewards.
    /// </summary>
    public sealed class EventTests : ServerTests
    {
        /// <summary>
        /// Shorthands for the event service, the leaderboard manager and the raid key wallet.
        /// </summary>
        static EventService Events { get { return App.OnlineServiceManager.GetService<EventService>(); } }
        static LeaderboardEventManager Manager { get { return App.Get<LeaderboardEventManager>(); } }
        static MelriLor.Core.Wallet Keys { get { return Profile.Instance.GetWallet(Currency.RaidKeyCurrency); } }

        /// <summary>
        /// Polls in 0.1 s steps for at most 3 s, then returns the operation whether or not it
        /// finished. Callers that read Data rely on the server answering within that time.
        /// </summary>
        static T Done<T>(GameRun run, T operation) where T : BasicAsyncOperation
        {
            for (int i = 0; i < 30 && !operation.IsDone; i++) run.Type("wait 0.1");
            return operation;
        }

        /// <summary>Scores in the running event as a raid's upload does.</summary>
        static void Score(GameRun run, long defender, int score)
        {
            // The player with id 0 is passed as defender where a score should not count against a
            // real rival.
            Done(run, Events.UpdateScore(1, defender, score, 1, 60, 12, 0, 1, 1, 1, 0, "dragon"));
        }

        /// <summary>Runs a coroutine of the game's, closing each chest opening screen it shows; returns their count.</summary>
        static int RunClosingChests(GameRun run, System.Collections.IEnumerator routine)
        {
            // Always runs the full 2 s in twenty steps. It closes every chest screen seen and
            // counts them; a coroutine that opens none returns 0.
            Manager.StartCoroutine(routine);
            int chests = 0;
            for (int i = 0; i < 20; i++)
            {
                run.Type("wait 0.1");
                if (App.SceneManager.CurrentPopup is ChestOpenScreen)
                {
                    run.Type("ChestOpenScreen Close");
                    chests++;
                }
            }
            return chests;
        }

        void MoveClocks(GameRun run, TimeSpan offset)
        {
            // Moving the server's clock is only seen after a refresh, which the 0.5 s wait lets
            // finish.
            m_server.ClockOffset = offset;
            run.Type("OnlineServiceManager RefreshServicesImmediately", "wait 0.5");
        }

        [Fact]
        public void TheLoginBringsTheStoreSeedAndChestTimerAndTheDungeonIsUploaded()
        {
            var run = Start();
            var user = App.OnlineServiceManager.GetService<AppServer.UserService>();
            Assert.True(user.IsLoggedIn);
            Assert.Equal(1000, user.User.PCubedID);
            var store = App.Get<FomoStoreManager>();
            // The store's reset falls about a day after login.
            Assert.InRange(store.ResetTimestamp - (long)DKCTime.UtcNowTimestamp, 86390, 86400);
            Assert.All(store.Offers, offer => Assert.NotNull(offer.Collectable));
            // Until a chest is opened, the unlock date is the Unix epoch.
            Assert.Equal(new DateTime(1970, 1, 1), App.OnlineServiceManager.GetCurrentChestUnlockDate());

            Assert.True(Done(run, App.OnlineServiceManager.AttemptToOpenChest()).Data.AllowedToOpen);
            DateTime unlock = App.OnlineServiceManager.GetCurrentChestUnlockDate();
            run.Type("EnvironmentManager PurchaseRoom 0");
            using (run = Start(run.Restart()))
            {
                Assert.Equal(unlock, App.OnlineServiceManager.GetCurrentChestUnlockDate());
                // After the restart, the user info uploaded for player 1000 holds a loc entry that
                // includes the room bought before it.
                string uploaded = Done(run, Events.GetUserInfo("1000", false)).Data.KeysToValues["user:1000"];
                Assert.Contains("\"loc\":[[1,0,0],[0,0,0]", uploaded);
            }
        }

        [Fact]
        public void SyncingEventsGivesTheCurrentEventWithThePlayersScoreRankAndTimeLeft()
        {
            // The rival is set to 40 points, and the player then scores 10 on it. The player ranks
            // second, in tier 2, with about a week of the event left.
            long rival = m_server.AddPlayer("Rival", "{\"def_pow\": 10}");
            using (var run = Start())
            {
                Done(run, Events.SetUserLeaderboardData("1", rival.ToString(), "{\"score\": 40}"));
                Score(run, rival, 10);
                run.Type("OnlineServiceManager RefreshServicesImmediately", "wait 0.5");
                Assert.Equal(1, Manager.CurrentEventID);
                Assert.Equal("Weekly", Manager.CurrentEvent.EventName);
                Assert.InRange(Manager.RemainingSecondsInCurrentEvent, 7 * 86400 - 10, 7 * 86400);
                Assert.Equal(10, Manager.UserScore.score);
                Assert.Equal(2, Manager.UserScore.rank);
                Assert.Equal(2, Manager.CurrentTier);
            }
        }

        [Fact]
        public void TheHubShowsTheWholeLeaderboardBelowItsTopThreeWithThePlayersOwnRow()
        {
            using (var run = Start())
            {
                // Four rivals score 20 to 50, and the player's 10 ranks fifth. The top three sit
                // above the list, so its first entry is the 20-point rival, whose name is shown
                // upper-cased.
                for (int score = 20; score <= 50; score += 10)
                    Done(run, Events.SetUserLeaderboardData("1", m_server.AddPlayer("Rival" + score, "{}").ToString(), "{\"score\": " + score + "}"));
                Score(run, 0, 10);
                run.Type("OnlineServiceManager RefreshServicesImmediately", "wait 0.5", "SceneTransitionManager ShowPopup PvPHub", "wait 1");
                Assert.Equal("RIVAL20", GameRun.Text(UnityEngine.GameObject.Find("Entry(Clone)"), "Name"));
                Assert.Equal("#5", GameRun.Text(UnityEngine.GameObject.Find("Local"), "Rank"));
            }
        }

        [Fact]
        public void ARaidWithPickedRaidersSubmitsItsScoreAndTurnsStarsIntoKeysAndXP()
        {
            using (var run = Start())
            {
                var dragon = App.Get<CharacterManager>().GetDefenderByStringId("dragon");
                dragon.Adopt();
                var raids = App.OnlineServiceManager.AttackRaidManager;
                // The adopted dragon is taken into a raid picked from the hub.
                run.RaidFromTheHub();
                Assert.Equal(PVPAttackRaidManager.State.Raiding, raids.CurrentState);
                run.Type("RaidManager SpawnNextPvPRaider", "wait 20");
                // 20 s after the first raider spawns, the raid shows results with 3 points.
                Assert.Equal(PVPAttackRaidManager.State.DisplayingRaidResults, raids.CurrentState);
                Assert.Equal(3, App.SceneManager.GetCurrentPopup<AttackResultsPopup>().Local.Score);
                run.Type("AttackResultsPopup CloseNow", "wait 1");

                // Closing the results sends the score. The player, alone on the board, is first,
                // and the 3 stars become 3 keys, 3 attack stars and 3 XP.
                Assert.Equal(PVPAttackRaidManager.State.Nothing, raids.CurrentState);
                Assert.Equal(3, Manager.UserScore.score);
                Assert.Equal(1, Manager.UserScore.rank);
                Assert.Equal(3, App.Get<EnergyManager>().KeysEarned);
                Assert.Equal(3, App.Get<StarManager>().AttackStarWallet.Value);
                Assert.Equal(3, App.Get<PlayerLevel>().TotalXP);
            }
        }

        [Fact]
        public void APlayerWhoSetNoLocationIsRaidedWhereTheirMonsterStandsAndPlayersWithNoMonsterAreNotOffered()
        {
            // Three with no monster, then three alike with an imp in the second location, all nearer the dragon's power than any bot.
            for (int i = 0; i < 3; i++) m_server.AddPlayer("Empty", "{\"loc\": [[0, 0, 0], [1, 0, 0]], \"dloc\": -1, \"def_pow\": 60, \"mon\": []}");
            // Every player sets dloc to -1. Only the rivals have a monster, an imp at location 1.
            for (int i = 0; i < 3; i++) m_server.AddPlayer("Rival", "{\"loc\": [[0, 0, 0], [1, 0, 0]], \"dloc\": -1, \"def_pow\": 60, \"mon\": [{\"id\": \"imp\", \"lvl\": 1, \"loc\": 1, \"rm\": 0}]}");
            using (var run = Start())
            {
                App.Get<CharacterManager>().GetDefenderByStringId("dragon").Adopt();
                // SkipBots leaves only the server's players to be matched.
                run.Type("PVPAttackRaidManager SkipBots");
                run.RaidFromTheHub();
                Assert.Equal(PVPAttackRaidManager.State.Raiding, App.OnlineServiceManager.AttackRaidManager.CurrentState);
                // The raid opens environment 1, where the rival's imp stands.
                Assert.Equal(1, EnvironmentManager.CurrentEnvironmentIndex);
            }
        }

        [Fact]
        public void ACancelledMatchUpOrAForfeitedRaidSubmitsNothing()
        {
            using (var run = Start())
            {
                var dragon = App.Get<CharacterManager>().GetDefenderByStringId("dragon");
                dragon.Adopt();
                var raids = App.OnlineServiceManager.AttackRaidManager;
                App.OnlineServiceManager.GoRaiding(new List<Character> { dragon });
                // Cancelling matchmaking returns to Nothing with no active PvP raid.
                run.Type("wait 0.5", "PVPMatchmakingPopup CancelPressed", "wait 0.5");
                Assert.Equal(PVPAttackRaidManager.State.Nothing, raids.CurrentState);
                Assert.False(RaidManager.IsActive(App.RaidManager.GetCurrentPvPRaid()));

                App.OnlineServiceManager.GoRaiding(new List<Character> { dragon });
                // The 4 s wait lets matchmaking finish before a raider is spawned.
                run.Type("wait 4", "RaidManager SpawnNextPvPRaider", "wait 1");
                Assert.Equal(PVPAttackRaidManager.State.Raiding, raids.CurrentState);
                raids.Forfeit();
                run.Type("wait 2");
                Assert.Equal(PVPAttackRaidManager.State.Nothing, raids.CurrentState);
                Assert.Null(App.SceneManager.GetCurrentPopup<AttackResultsPopup>());
                // After the forfeit, the server still has the player at 0 and no keys were earned.
                Assert.Equal(0, Done(run, Events.RefreshEvents(1)).Data[0].us.score);
                Assert.Equal(0, App.Get<EnergyManager>().KeysEarned);
            }
        }

        [Fact]
        public void TheHubsKeyChestIsBoughtForKeysWhenTheServerAllowsAndRefusedWithoutKeysAndItsTimeIsSaved()
        {
            var run = Start();
            var chests = App.Get<RaidChestManager>();
            // The raid chest belongs to event 1.
            Assert.Equal(1, chests.EventID);
            // Neither without a chest nor without keys is the server asked.
            run.Type("RaidChestManager PurchaseChestRoutine", "SceneTransitionManager ShowPopup PvPHub", "wait 0.5", "PvPHubPopup KeyChestClicked", "wait 0.5");
            Assert.NotNull(App.SceneManager.GetCurrentPopup<NotEnoughRaidKeysPopup>());
            Assert.Equal(0, chests.TimeRemaining);

            Keys.Add(12);
            // Escape shuts the not-enough-keys popup. The chest then costs 5 of the 12 keys, and
            // the server sets an hour's wait.
            run.Type("key Escape", "wait 0.2", "PvPHubPopup KeyChestClicked", "wait 0.5", "ChestOpenScreen Close", "wait 0.2");
            Assert.Equal(7, Keys.Value);
            Assert.InRange(chests.TimeRemaining, 3590, 3600);

            // The next chest waits out the hour the server set.
            run.Type("PvPHubPopup KeyChestClicked", "wait 0.5");
            // No chest screen opens while the hour runs, and no keys are taken.
            Assert.Null(App.SceneManager.GetCurrentPopup<ChestOpenScreen>());
            Assert.Equal(7, Keys.Value);
            using (run = Start(run.Restart()))
            {
                Assert.InRange(App.Get<RaidChestManager>().TimeRemaining, 3500, 3600);
                // The timer comes back after the restart, and no stack trace from
                // RaidChestManager.Update is logged.
                Assert.DoesNotContain(run.Log, l => l.Contains("RaidChestManager.Update"));
            }
        }

        [Fact]
        public void RaidsOnThePlayersDungeonBecomeDefenceResultsWhoseStarsOpenTheHubsDefenceChestAtItsCostAndReadingThemMarksThemRead()
        {
            var run = Start();
            // First on the board, so in the tier whose defence chest costs three stars.
            Score(run, 0, 10);
            // The first player's run is disposed so that a second Start can act as another player
            // and score twice against player 1000.
            run.Dispose();
            using (var attacker = Start())
            {
                Score(attacker, 1000, 1);
                Score(attacker, 1000, 1);
            }
            // Reopening the first save folder brings back player 1000, whose defence results list
            // the attacker.
            using (run = Start(new GameRun(run.SaveFolder)))
            {
                Assert.Equal(2, Manager.UnreadDefenseResults.Count);
                var result = Manager.UnreadDefenseResults[0];
                Assert.Equal("Player1001", result.AttackerAlias);
                Assert.Equal(2, result.GetScore());
                run.Type("SceneTransitionManager ShowPopup PvPHub", "wait 0.5", "PvPHubPopup ShowDefenseResults", "wait 0.2", "DefenseResultsPopup Close", "wait 3");
                // The two raids' four stars open the three-star chest.
                Assert.Equal(1, App.Get<StarManager>().DefenseStarWallet.Value);
                // The leftover star stays in the wallet, and the chest screen stays open.
                Assert.NotNull(App.SceneManager.GetCurrentPopup<ChestOpenScreen>());
                Assert.Empty(Manager.UnreadDefenseResults);
                // Results that have been read stay read after a refresh, and no Raided inbox
                // messages are left.
                run.Type("OnlineServiceManager RefreshServicesImmediately", "wait 0.5");
                Assert.Empty(Manager.UnreadDefenseResults);
                Assert.Empty(App.Get<InboxManager>().GetMessages(InboxMessageType.Raided));
            }
        }

        [Fact]
        public void DailyRewardsAndTheFinalChestOfAFinishedEventAreClaimedOnce()
        {
            using (var run = Start())
            {
                Score(run, 0, 10);
                run.Type("SceneTransitionManager ShowPopup PvPHub");
                // 2.01 days in, two daily rewards are due. Each chest they open gives a key, so
                // the player has 2 keys, and a second claim opens nothing.
                MoveClocks(run, TimeSpan.FromDays(2.01));
                Assert.Equal(2, Manager.TotalUnclaimedDailyRewards());
                Assert.Equal(2, RunClosingChests(run, Manager.ClaimLeaderboardDailyRewards()));
                Assert.Equal(2, Keys.Value);
                Assert.Equal(0, RunClosingChests(run, Manager.ClaimLeaderboardDailyRewards()));
                Assert.Equal(2, Keys.Value);

                // Once the event has ended, the hub shows its standings, then claims its final chest.
                MoveClocks(run, TimeSpan.FromDays(7.01));
                // At 7.01 days the event has ended. The player, first on the board, gets tier 1's
                // final chest, shown by the open hub's result popup.
                var result = Assert.Single(Manager.PendingEventRewards);
                Assert.Equal("leaderboard_tier_1", result.FinalReward.ChestID);
                Assert.Same(result, App.SceneManager.GetCurrentPopup<TopEmployeeEventResultPopup>().Result);
                run.Type("TopEmployeeEventResultPopup Close", "wait 0.5", "ChestOpenScreen Close", "wait 0.5");
                Assert.Equal(3, Keys.Value);
                Assert.Empty(Manager.PendingEventRewards);
                // Claiming the same result again opens nothing. A refresh brings no popup back,
                // and the keys stay at 3.
                Assert.Equal(0, RunClosingChests(run, Manager.ClaimLeaderboardReward(result)));
                run.Type("OnlineServiceManager RefreshServicesImmediately", "wait 0.5");
                Assert.Null(App.SceneManager.GetCurrentPopup<TopEmployeeEventResultPopup>());
                Assert.Equal(3, Keys.Value);
            }
        }

        [Fact]
        public void AnEndedEventsStandingsShowWhenTheHubIsOpenedLaterAndEachTierItsOwnFinalChest()
        {
            using (var run = Start())
            {
                Score(run, 0, 10);
                // The hub is opened only after the event ended and still shows the standings. No
                // stack trace from PrizeTierPopulator.Populate is logged, and the third prize
                // tier's chest shows as leaderboard_tier_3.
                MoveClocks(run, TimeSpan.FromDays(7.01));
                run.Type("SceneTransitionManager ShowPopup PvPHub", "wait 0.5");
                Assert.NotNull(App.SceneManager.GetCurrentPopup<TopEmployeeEventResultPopup>());
                Assert.DoesNotContain(run.Log, line => line.Contains("at PrizeTierPopulator.Populate"));
                run.Type("TopEmployeeEventResultPopup Close", "wait 0.5", "ChestOpenScreen Close", "wait 0.5", "PrizeTier(Clone)#3 OnChestPressed", "wait 0.2");
                Assert.Equal("leaderboard_tier_3", App.SceneManager.GetCurrentPopup<ChestInfoPopup>().Chest.Definition.ID);
            }
        }

        [Fact]
        public void TheHubShowsTheRowsJustAboveAndBelowThePlayer()
        {
            using (var run = Start())
            {
                // Rivals at 20 and 5 bracket the player's 10, so they fill the rows above and
                // below the player.
                foreach (int score in new[] { 20, 5 })
                    Done(run, Events.SetUserLeaderboardData("1", m_server.AddPlayer("Rival" + score, "{}").ToString(), "{\"score\": " + score + "}"));
                Score(run, 0, 10);
                run.Type("OnlineServiceManager RefreshServicesImmediately", "wait 0.5", "SceneTransitionManager ShowPopup PvPHub", "wait 1");
                Assert.Equal("RIVAL20", GameRun.Text(UnityEngine.GameObject.Find("AboveEntry"), "Name"));
                Assert.Equal("RIVAL5", GameRun.Text(UnityEngine.GameObject.Find("BelowEntry"), "Name"));
            }
        }
    }
}
