using System;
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
        [Serializable]
        class Holder<T> { public T m; }

        /// <summary>A scene object built from its fields, as the screen's scene would hold it.</summary>
        static T Build<T>(string components, string children)
        {
            var json = "{\"m\": {\"name\": \"" + typeof(T).Name + "\", \"active\": true, \"components\": {" + components + "}, \"children\": [" + children + "]}}";
            return JsonUtility.FromJson<Holder<T>>(json).m;
        }

        static string Child(string name, string components = "") { return "{\"name\": \"" + name + "\", \"components\": {" + components + "}}"; }

        const string TextComponent = "\"UnityEngine.UI.Text\": {}";

        static string Text(GameObject root, string path) { return root.transform.Find(path).GetComponent<Text>().text; }

        static ChestOpenSummary ObtainChestAndShowIt(GameRun run, out Chest chest)
        {
            chest = App.ChestManager.MakeChest("chest_traps_spells");
            App.Get<ChestRewardManager>().ObtainChest(chest, EconomyTracking.Context.Calendar_Reward);
            run.Type("wait 0.1");
            return UnityEngine.Object.FindObjectOfType<ChestOpenSummary>();
        }

        [Fact]
        public void AnObtainedChestsSummaryListsItsCardsAndCurrenciesUpToItsTileCount()
        {
            using (var run = new GameRun())
            {
                run.Type("TutorialManager Skip", "EnvironmentManager PurchaseRoom 0");
                ((SpellCard)App.Get<SpellCardManager>().GetCollectableById("SC_FIREBALL")).Unlock();
                Chest chest;
                var summary = ObtainChestAndShowIt(run, out chest).gameObject;
                Assert.Equal(PopupType.ChestSummary, App.SceneManager.CurrentPopupType);
                // Two traps and a spell card.
                var cards = chest.Rewards.Where(r => r.CharacterReward != null).ToList();
                var grid = summary.transform.Find("Collection/Grid");
                Assert.Equal(3, cards.Count);
                Assert.Equal(3, grid.childCount);
                Assert.Equal(PendingRewardType.NewSpellCard, cards[2].Type);
                Assert.Equal("x" + cards[0].CharacterReward.Duplicates, Text(grid.GetChild(0).gameObject, "Quantity"));
                var soft = chest.Rewards.Single(r => r.Type == PendingRewardType.SoftCurrency);
                Assert.Equal("+<img=soft/>" + soft.CurrencyReward.CurrencyToString(2), Text(summary, "Currency/Soft/Text"));
                Assert.True(summary.transform.Find("Currency/Prestige").gameObject.activeSelf);
                Assert.False(summary.transform.Find("Currency/Premium").gameObject.activeSelf);

                run.Type("ChestOpenScreen Close");
                Assert.Equal(PopupType.None, App.SceneManager.CurrentPopupType);
                Assert.Null(UnityEngine.Object.FindObjectOfType<ChestOpenSummary>());

                App.SceneManager.OnPopupShown += type => UnityEngine.Object.FindObjectOfType<ChestOpenSummary>().MaxDisplayCards = 2;
                grid = ObtainChestAndShowIt(run, out chest).transform.Find("Collection/Grid");
                Assert.Equal(2, grid.childCount);
            }
        }

        [Fact]
        public void LevellingFromTheMonsterPanelSpendsItsGoldAndWithoutItOpensNotEnoughGold()
        {
            using (var run = new GameRun())
            {
                run.Type("TutorialManager Skip");
                var imp = App.Get<CharacterManager>().GetDefenderByStringId("imp");
                imp.Adopt();
                imp.AddDuplicates(3);
                var panel = Build<MonsterCollectionInfoPanel>(
                    "\"UnityEngine.Animator\": {}, \"MonsterFrameDisplay\": {\"m_levelText\": \"Level/UnityEngine.UI.Text\"},"
                    + " \"MonsterCellDuplicateDisplay\": {\"m_countText\": \"Count/UnityEngine.UI.Text\", \"m_fullCountText\": \"Count/UnityEngine.UI.Text\", \"m_fullBarContainer\": \"Full\", \"m_progressBarContainer\": \"Progress\", \"m_bar\": \"Bar/UnityEngine.UI.Image\"},"
                    + " \"MonsterRarityImage\": {\"m_textLabels\": []}, \"MonsterStatus\": {\"m_new\": \"New\", \"m_assigned\": \"Assigned\", \"m_reviving\": \"Reviving\"},"
                    + " \"MonsterSkillsDisplay\": {\"m_activeSkill\": \"Active\", \"m_passiveSkill\": \"Passive\"},"
                    + " \"MonsterCollectionInfoPanel\": {\"m_frameDisplay\": \"MonsterFrameDisplay\", \"m_duplicateDisplay\": \"MonsterCellDuplicateDisplay\", \"m_rarityDisplay\": \"MonsterRarityImage\", \"m_statusDisplay\": \"MonsterStatus\","
                    + " \"m_skillsDisplay\": \"MonsterSkillsDisplay\", \"m_statsDisplay\": \"Stats/MonsterStatsDisplay\", \"m_healthDisplay\": \"Health/MonsterHealthDisplay\", \"m_levelUpAnimator\": \"UnityEngine.Animator\","
                    + " \"m_promoteButton\": \"Promote/DKCButton\", \"m_maxButton\": \"Max\", \"m_rarityTab\": \"MonsterRarityImage\", \"m_needMoreDuplicates\": \"NeedMore\", \"m_levelUpNA\": \"NA\", \"m_jumpToButton\": \"JumpTo\"}",
                    string.Join(", ", Child("Level", TextComponent), Child("Count", TextComponent), Child("Bar", "\"UnityEngine.UI.Image\": {}"),
                        Child("Full"), Child("Progress"), Child("New"), Child("Assigned"), Child("Reviving"), Child("Active"), Child("Passive"),
                        Child("Stats", TextComponent + ", \"MonsterStatsDisplay\": {\"m_damageText\": \"UnityEngine.UI.Text\", \"m_healthText\": \"UnityEngine.UI.Text\", \"m_cooldownText\": \"UnityEngine.UI.Text\", \"m_powerText\": \"UnityEngine.UI.Text\"}"),
                        Child("Health", TextComponent + ", \"UnityEngine.UI.Image\": {}, \"MonsterHealthDisplay\": {\"m_bar\": \"UnityEngine.UI.Image\", \"m_healthText\": \"UnityEngine.UI.Text\"}"),
                        Child("Promote", TextComponent + ", \"UnityEngine.UI.Button\": {}, \"DKCButton\": {\"m_button\": \"UnityEngine.UI.Button\", \"m_specifiedText\": \"UnityEngine.UI.Text\", \"m_labelText\": \"UnityEngine.UI.Text\"}"),
                        Child("Max"), Child("NeedMore"), Child("NA"), Child("JumpTo")));
                panel.Initialise(imp);
                Assert.Equal("100", Text(panel.gameObject, "Promote"));
                Assert.False(imp.IsNew);

                panel.OnLevelupClicked();
                run.Type("wait 0.1");
                Assert.Equal(PopupType.NotEnoughGold, App.SceneManager.CurrentPopupType);
                Assert.Equal(1, imp.Level);

                run.Type("NotEnoughGoldPopup Close");
                var gold = Profile.Instance.GetWallet(Currency.SoftCurrency);
                gold.Add(150, EconomyTracking.Context.None);
                panel.OnLevelupClicked();
                Assert.Equal(2, imp.Level);
                Assert.Equal(50, gold.Value);
                Assert.Equal("2", Text(panel.gameObject, "Level"));
                // Level 2 asks for more duplicates than the one left.
                Assert.False(panel.transform.Find("Promote").GetComponent<Button>().interactable);
                Assert.True(panel.transform.Find("NeedMore").gameObject.activeSelf);
            }
        }

        [Fact]
        public void CastingASpellCardRunsItsSpellAndItsStatsShowItsDescription()
        {
            using (var run = new GameRun())
            {
                var card = (SpellCard)App.Get<SpellCardManager>().GetCollectableById("SC_FIREBALL");
                var effect = Build<SpellCardEffect>("\"SpellCardEffect\": {\"m_effects\": \"Effects\"}", Child("Effects"));
                effect.Initialize(card);
                var effects = effect.transform.Find("Effects").gameObject;
                Assert.False(effects.activeSelf);
                effect.TriggerEffect();
                Assert.True(effects.activeSelf);
                Assert.True(card.ActiveSpell.HasOngoingEffects());
                effect.SpellEffectFinished();
                Assert.False(effects.activeSelf);

                var stats = Build<SpellCardSelectStats>(
                    "\"MonsterRarityImage\": {\"m_textLabels\": []}, \"SpellCardFrameDisplay\": {\"m_levelText\": \"Level/UnityEngine.UI.Text\"},"
                    + " \"SpellCardSelectStats\": {\"m_monsterRarity\": \"MonsterRarityImage\", \"m_frameDisplay\": \"SpellCardFrameDisplay\", \"m_descriptionText\": \"Description/SmartText\"}",
                    Child("Level", TextComponent) + ", " + Child("Description", "\"SmartText\": {}"));
                stats.Show(card);
                Assert.Equal("1", Text(stats.gameObject, "Level"));
                Assert.Equal("Hurls a fireball that stuns the raiders it hits.", Text(stats.gameObject, "Description"));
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
                Assert.Equal(new[] { "facebook", "facebookmessenger" }, buttons.Select(b => b.GetComponent<Image>().sprite.name));
                Assert.Equal(new[] { "Facebook", "Messenger" }, buttons.Select(b => b.GetComponent<Text>().text));

                buttons[1].OnClick();
                Assert.Contains("GetSocial: invite through facebookmessenger failed: Not logged in", run.Log);
                Assert.DoesNotContain("GetSocial: invite through facebook failed: Not logged in", run.Log);

                popup.Close();
                Assert.Null(manager.CurrentShare);
                Assert.False(App.SceneManager.IsPopupVisible);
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
                run.Type("SceneTransitionManager ShowPopup PlayerLevel", "wait 0.1", "key Escape");
                Assert.False(scenes.IsPopupVisible);

                run.Type("key Escape", "wait 0.1");
                Assert.Equal(PopupType.ExitConfirmation, scenes.CurrentPopupType);
                run.Type("key Escape", "wait 0.1");
                Assert.False(scenes.IsPopupVisible);
                Assert.Equal(ExitConfirmationPopup.Result.Cancel, ExitConfirmationPopup.PopupResult);

                var imp = App.Get<CharacterManager>().GetDefenderByStringId("imp");
                imp.Adopt();
                var attack = App.Get<PVPAttackRaidManager>();
                attack.StartCoroutine(attack.GoRaiding(1, new List<Character> { imp }, new List<SpellCard>()));
                run.Type("wait 1", "PVPMatchmakingPopup Close", "wait 0.5");
                Assert.True(App.RaidManager.IsPvP());
                run.Type("key Escape", "wait 0.1");
                Assert.Equal(PopupType.PvPBattlePause, scenes.CurrentPopupType);
                Assert.True(App.RaidManager.RaidShouldPause());
            }
        }

        [Fact]
        public void AnUnpaidMonthlyCardIsNotBoughtNorCountedAndItsPanelShowsItsPriceThenItsDays()
        {
            using (var run = Start())
            {
                run.Type("SceneTransitionManager ShowPopup Store", "wait 0.1");
                var panel = GameObject.Find("MonthlyCard").GetComponent<MonthlyCardPopulator>();
                Assert.Equal("Monthly Card", Text(panel.gameObject, "Title"));
                Assert.Equal("$4.99", Text(panel.gameObject, "Cost"));
                Assert.Equal("300", Text(panel.gameObject, "Total"));
                Assert.False(panel.transform.Find("Days").gameObject.activeSelf);
                // The week's event ends in a week, its daily rewards pay out in a day.
                var events = App.Get<LeaderboardEventManager>();
                Assert.Equal(TimeFormatter.TimeToString(events.RemainingSecondsInCurrentEvent, 0), Text(panel.gameObject, "Payday"));
                Assert.Equal(TimeFormatter.TimeToString(events.SecondsUntilNextDailyRewardPayout), Text(panel.gameObject, "DailyPayout/Timer"));

                run.Type("MonthlyCard Purchase", "wait 0.5");
                Assert.Contains(run.Log, l => l.EndsWith("StoreManager: purchase failed: Purchase cancelled: the account has no way to pay"));
                Assert.Empty(App.Get<LifetimeStats>().LifetimePurchaseStats.Purchases);
                Assert.Null(App.Get<MonthlyCardManager>().GetMonthlyCard("MonthlyCard"));
                Assert.False(App.Get<InvestorManager>().IsInvestor);

                // A verified purchase would add the card; only the investment plan's card makes an investor.
                App.Get<MonthlyCardManager>().AddMonthly("MonthlyCard");
                Assert.False(App.Get<InvestorManager>().IsInvestor);
                run.Type("StoreSection Refresh");
                Assert.True(panel.transform.Find("Days").gameObject.activeSelf);
                Assert.Equal("30", Text(panel.gameObject, "Days"));
            }
        }

        [Fact]
        public void OfflineAPurchaseShowsTheServerErrorAndNeverReachesTheStore()
        {
            m_server.Dispose();
            using (var run = Start())
            {
                App.Get<PurchaseManager>().PurchaseProduct(Singleton<StoreManager>.Instance.Catalogue["MonthlyCard"]);
                run.Type("wait 0.1");
                Assert.Equal("Purchase failed", App.SceneManager.GetCurrentPopup<GenericErrorPopup>().Title);
                Assert.DoesNotContain(run.Log, l => l.Contains("StoreManager: purchasing"));
            }
        }
    }
}
