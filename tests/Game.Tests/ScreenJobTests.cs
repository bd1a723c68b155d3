/*
 * Opens screens around the game and checks them through their own handlers: the chest summary, the
 * monster management panel, spell cards in a PvP raid, the share popup, the back key, and the
 * store's monthly card panel with and without the server. Most steps are typed console commands
 * naming a scene object and method; GameRun.Text reads a child label by path. Tests that need
 * players to match against add them to m_server before Start, and the offline test disposes
 * m_server before the game starts.
 */
using System.Collections.Generic;
using System.Linq;
using MelriLor.Core;
using MelriLor.Store;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The screens around the ring: chest summary, monster panel, spell card, share popup, back
    /// button and the store's monthly card, through the game's own handlers.
    /// </summary>
    public sealed class ScreenJobTests : ServerTests
    {
        [Fact]
        public void AnObtainedChestsSummaryListsItsCardsAndCurrencies()
        {
            using (var run = new GameRun())
            {
                run.Type("TutorialManager Skip", "EnvironmentManager PurchaseRoom 0");
                // The chest is made and obtained directly, and the summary popup opens on the next
                // frame.
                var chest = App.ChestManager.MakeChest("chest_traps_spells");
                App.Get<ChestRewardManager>().ObtainChest(chest, EconomyTracking.Context.Calendar_Reward);
                run.Type("wait 0.1");
                var summary = UnityEngine.Object.FindObjectOfType<ChestOpenSummary>().gameObject;
                Assert.Equal(PopupType.ChestSummary, App.SceneManager.CurrentPopupType);
                // Two traps and a spell card.
                var cards = chest.Rewards.Where(r => r.CharacterReward != null).ToList();
                var grid = summary.transform.Find("Collection/Grid");
                Assert.Equal(3, cards.Count);
                // One grid cell per card reward, in reward order, so cell 0 shows the first card's
                // duplicates.
                Assert.Equal(3, grid.childCount);
                Assert.Equal(PendingRewardType.NewSpellCard, cards[2].Type);
                Assert.Equal("x" + cards[0].CharacterReward.Duplicates, GameRun.Text(grid.GetChild(0).gameObject, "Quantity"));
                var soft = chest.Rewards.Single(r => r.Type == PendingRewardType.SoftCurrency);
                Assert.Equal("+<img=soft/>" + soft.CurrencyReward.CurrencyToString(2), GameRun.Text(summary, "Currency/Soft/Text"));
                // The prestige row is shown and the premium row hidden for this chest.
                Assert.True(summary.transform.Find("Currency/Prestige").gameObject.activeSelf);
                Assert.False(summary.transform.Find("Currency/Premium").gameObject.activeSelf);

                run.Type("ChestOpenScreen Close");
                Assert.Equal(PopupType.None, App.SceneManager.CurrentPopupType);
                // Closing destroys the summary object as well as clearing the popup.
                Assert.Null(UnityEngine.Object.FindObjectOfType<ChestOpenSummary>());
            }
        }

        [Fact]
        public void TheManagementSectionLevelsTheChosenMonsterForItsGoldSharesItAndJumpsToItsRoomAndTheLevelIsKept()
        {
            // Not in a using block here, because run is replaced by its restart further down,
            // which is disposed.
            var run = new GameRun();
            run.Type("TutorialManager Skip");
            var imp = App.Get<CharacterManager>().GetDefenderByStringId("imp");
            imp.Adopt();
            imp.AddDuplicates(3);
            // The imp is picked for room 1, then chosen in the management popup and levelled with
            // no gold.
            run.Type("Room1 _SelectDefender", "wait 0.1", "DefenderSelectItem(Clone)#2 Select", "SceneTransitionManager ShowPopup MonsterManagement", "wait 0.1",
                "MonsterCell(Clone)#1 Select", "MonsterInfoPanel OnLevelupClicked", "wait 0.1");
            Assert.Equal(PopupType.NotEnoughGold, App.SceneManager.CurrentPopupType);
            Assert.Equal(1, imp.Level);
            // Opening the imp's panel clears its new flag even though the level-up failed.
            Assert.False(imp.IsNew);

            var gold = Profile.Instance.GetWallet(Currency.SoftCurrency);
            gold.Add(150, EconomyTracking.Context.None);
            run.Type("NotEnoughGoldPopup Close", "MonsterInfoPanel OnLevelupClicked");
            var panel = GameObject.Find("MonsterInfoPanel");
            Assert.Equal(2, imp.Level);
            // With 150 gold the level-up succeeds and costs 100, leaving 50; the panel shows level
            // 2 and the imp has 50 maximum health.
            Assert.Equal(50, gold.Value);
            Assert.Equal("2", GameRun.Text(panel, "Level"));
            Assert.Equal(50, imp.MaxHealth);
            // Level 2 asks for more duplicates than the one left.
            Assert.True(panel.transform.Find("NeedMore").gameObject.activeSelf);

            run.Type("MonsterInfoPanel _Share", "wait 0.1");
            Assert.Equal(PopupType.SocialShare, App.SceneManager.CurrentPopupType);
            // Sharing a monster must not log a missing rarity lookup.
            Assert.DoesNotContain(run.Log, line => line.Contains("Can not find Rarity"));
            run.Type("SocialSharePopup Close", "MonsterInfoPanel OnJumpToClicked", "wait 0.1");
            // Jumping to the room clears the current share and leaves no popup or section open.
            Assert.Null(App.Get<DKCShareManager>().CurrentShare);
            Assert.Equal(PopupType.None, App.SceneManager.CurrentPopupOrSectionType);
            using (run = run.Restart())
            {
                // The level comes from the saved profile in the restarted run.
                Assert.Equal(2, App.Get<CharacterManager>().GetDefenderByStringId("imp").Level);
            }
        }

        [Fact]
        public void ASpellCardPickedInTheHubIsCastInThePvPRaidOnTheOpponentsDefenderAndRefusedOnCooldown()
        {
            // Nearer the dragon's power than any bot, with an ogre in the first room of their second location.
            for (int i = 0; i < 3; i++) m_server.AddPlayer("Rival", "{\"loc\": [[1, 0, 0], [1, 0, 0]], \"dloc\": 1, \"def_pow\": 60, \"mon\": [{\"id\": \"ogre\", \"lvl\": 1, \"loc\": 1, \"rm\": 0}]}");
            // Three matching players are added first, so matchmaking has an opponent once bots are
            // skipped.
            using (var run = Start())
            {
                var dragon = App.Get<CharacterManager>().GetDefenderByStringId("dragon");
                dragon.Adopt();
                ((SpellCard)App.Get<SpellCardManager>().GetCollectableById("SC_FIREBALL")).Adopt();
                run.Type("PVPAttackRaidManager SkipBots", "SceneTransitionManager ShowPopup PvPHub", "wait 0.5", "PvPHubPopup StartRaidClicked", "SpellCards OnPressed", "SpellCards AssignPressed");
                var stats = GameObject.Find("SpellCards");
                Assert.Equal("1", GameRun.Text(stats, "Level"));
                Assert.Equal("Hurls a fireball that stuns the raiders it hits.", GameRun.Text(stats, "Description"));
                // The raider picker, ready, and a four-second wait start the raid; one raider is
                // then spawned so there is a live raider to compare with.
                run.Type("RaiderPickerItem(Clone)#1 Select", "AttackerPicker AssignPressed", "PvPHubPopup RaiderPickerReadyClicked", "wait 4", "RaidManager SpawnNextPvPRaider", "wait 0.5");
                var raider = App.RaidManager.GetCurrentPvPRaid().RaidingParty.AliveRaiders[0];
                // The opponent's ogre sits at location 1, room 0, as in the added player data.
                var ogre = App.Get<CharacterManager>().GetDefender(1, 0);
                int health = ogre.Health, raiderHealth = raider.Health;
                run.Type("SpellCardEffect(Clone) TriggerEffect");
                // The fireball deals 60 to the opponent's ogre and leaves the raider untouched.
                Assert.Equal(health - 60, ogre.Health);
                Assert.Equal(raiderHealth, raider.Health);
                run.Type("wait 0.6");
                // The stun and the spell visual appear after a short delay, not on the cast
                // itself.
                Assert.True(ogre.IsStunned);
                Assert.True(UnityEngine.Object.FindObjectOfType<AnimatedSpellVisual>().gameObject.activeSelf);
                health = ogre.Health;
                run.Type("SpellCardEffect(Clone) TriggerEffect");
                // A second cast right away changes nothing, since the card is on cooldown.
                Assert.Equal(health, ogre.Health);
            }
        }

        [Fact]
        public void TheSharePopupOffersOneButtonPerProviderWithAnIconAndSharesToThePressedOne()
        {
            using (var run = Start())
            {
                var manager = App.Get<DKCShareManager>();
                manager.ShareCharacter(App.Get<CharacterManager>().GetDefenderByStringId("imp"));
                run.Type("wait 0.1");
                var popup = App.SceneManager.GetCurrentPopup<SocialSharePopup>();
                var buttons = GameObject.Find("ShareButtons").GetComponentsInChildren<SocialShareButton>();
                // One button per provider, in this order, each with a matching icon sprite and
                // label.
                Assert.Equal(new[] { "facebook", "facebookmessenger" }, buttons.Select(b => b.GetComponent<Image>().sprite.name));
                Assert.Equal(new[] { "Facebook", "Messenger" }, buttons.Select(b => b.GetComponent<Text>().text));

                buttons[1].OnClick();
                // Only the pressed provider is tried; its failure is logged because no account is
                // logged in.
                Assert.Contains("GetSocial: invite through facebookmessenger failed: Not logged in", run.Log);
                Assert.DoesNotContain("GetSocial: invite through facebook failed: Not logged in", run.Log);

                popup.Close();
                // Closing the popup clears the current share and hides all popups.
                Assert.Null(manager.CurrentShare);
                Assert.False(App.SceneManager.IsPopupVisible);

                // Shown with no share, it closes all the same.
                run.Type("SceneTransitionManager ShowPopup SocialShare", "wait 0.1", "SocialSharePopup Close");
                Assert.False(App.SceneManager.IsPopupVisible);
                Assert.DoesNotContain(run.Log, line => line.Contains("Close failed"));
            }
        }

        [Fact]
        public void BackClosesTheTopPopupPausesARunningRaidOrOffersToExit()
        {
            // A returning player: the first tutorial was done in an earlier session.
            var first = Start();
            first.Type("TutorialManager Skip");
            using (var run = Start(first.Restart()))
            {
                var scenes = App.SceneManager;
                // Escape closes an open popup first.
                run.Type("SceneTransitionManager ShowPopup PlayerLevel", "wait 0.1", "key Escape");
                Assert.False(scenes.IsPopupVisible);

                run.Type("key Escape", "wait 0.1");
                // With nothing open, Escape offers the exit confirmation, and Escape again closes
                // it with a Cancel result.
                Assert.Equal(PopupType.ExitConfirmation, scenes.CurrentPopupType);
                run.Type("key Escape", "wait 0.1");
                Assert.False(scenes.IsPopupVisible);
                Assert.Equal(ExitConfirmationPopup.Result.Cancel, ExitConfirmationPopup.PopupResult);

                var imp = App.Get<CharacterManager>().GetDefenderByStringId("imp");
                imp.Adopt();
                var attack = App.Get<PVPAttackRaidManager>();
                // The PvP raid is started directly as a coroutine on location 1 with only the imp
                // and no spell cards.
                attack.StartCoroutine(attack.GoRaiding(1, new List<Character> { imp }, new List<SpellCard>()));
                run.Type("wait 1", "PVPMatchmakingPopup Close", "wait 0.5");
                Assert.True(App.RaidManager.IsPvP());
                run.Type("key Escape", "wait 0.1");
                // During a running PvP raid, Escape opens the pause popup and the raid reports it
                // should pause.
                Assert.Equal(PopupType.PvPBattlePause, scenes.CurrentPopupType);
                Assert.True(App.RaidManager.RaidShouldPause());
            }
        }

        [Fact]
        public void TheMonthlyCardsPanelShowsItsPriceAndTheEventsPayoutTimers()
        {
            using (var run = Start())
            {
                run.Type("SceneTransitionManager ShowPopup Store", "wait 0.1");
                var panel = GameObject.Find("MonthlyCard").GetComponent<MonthlyCardPopulator>();
                Assert.Equal("Monthly Card", GameRun.Text(panel.gameObject, "Title"));
                Assert.Equal("$4.99", GameRun.Text(panel.gameObject, "Cost"));
                Assert.Equal("300", GameRun.Text(panel.gameObject, "Total"));
                // The Days element is hidden in this state.
                Assert.False(panel.transform.Find("Days").gameObject.activeSelf);
                // The week's event ends in a week, its daily rewards pay out in a day.
                var events = App.Get<LeaderboardEventManager>();
                // Both timers must show exactly what the event manager reports, formatted the same
                // way.
                Assert.Equal(TimeFormatter.TimeToString(events.RemainingSecondsInCurrentEvent, 0), GameRun.Text(panel.gameObject, "Payday"));
                Assert.Equal(TimeFormatter.TimeToString(events.SecondsUntilNextDailyRewardPayout), GameRun.Text(panel.gameObject, "DailyPayout/Timer"));
            }
        }

        [Fact]
        public void OfflineAPurchaseShowsTheServerErrorAndNeverReachesTheStore()
        {
            // m_server is disposed before the game starts, so no server is reachable during this
            // run.
            m_server.Dispose();
            using (var run = Start())
            {
                App.Get<PurchaseManager>().PurchaseProduct(Singleton<StoreManager>.Instance.Catalogue["MonthlyCard"]);
                run.Type("wait 0.1");
                // The failure is shown as an error popup, and the store purchase step is never
                // logged.
                Assert.Equal("Purchase failed", App.SceneManager.GetCurrentPopup<GenericErrorPopup>().Title);
                Assert.DoesNotContain(run.Log, l => l.Contains("StoreManager: purchasing"));
            }
        }
    }
}
