using System.Linq;
using Clicker.Core;
using MelriLor.Core.Storage;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// AI audits and prestige, against the server stand-in.
    /// </summary>
    public sealed class RaidTests : ServerTests
    {
        /// <summary>
        /// Reads a wallet's balance, so currencies compare as plain numbers.
        /// </summary>
        static double Value(Currency currency) { return Profile.Instance.GetWallet(currency).Value; }
        static PopupType Shown { get { return App.Get<SceneTransitionManager>().CurrentPopupOrSectionType; } }

        /// <summary>Runs the started audit until its summary shows.</summary>
        static Audit RunAudit(GameRun run)
        {
            var audit = App.RaidManager.GetCurrentAudit();
            // At most 60 waits of 0.5 s, which is 30 s of game time. The loop stops as soon as the
            // summary shows.
            for (int i = 0; i < 60 && Shown != PopupType.RaidSummary; i++) run.Type("wait 0.5");
            // If the loop ran out before the audit ended, the failure shows here as the wrong
            // state.
            Assert.Equal(Raid.State.Complete, audit.CurrentState);
            return audit;
        }

        [Fact]
        public void AnAuditTheDefendersBeatShowsItsSummaryThenGrantsItsChestAndTheWinIsSavedUntilPrestigePaysForIt()
        {
            // Past the first tutorial, the spike pit in the first room, then the second room bought.
            var run = Start();
            run.Type("TutorialManager Skip", "EnvironmentManager PurchaseRoom 0");
            var trap = CollectionTests.PlaceSpikePit(run);
            // The 2000 gold pays for the second room.
            Profile.Instance.GetWallet(Currency.SoftCurrency).Add(2000, EconomyTracking.Context.None);
            run.Type("EnvironmentManager PurchaseRoom 1");
            var setup = App.Get<DefenseSetupManager>().GetCurrentDefenseSetup();
            // The spike pit stays assigned after the second room is bought.
            Assert.Same(trap, setup.GetAssignedTrap(0, 0));
            App.Get<CharacterManager>().GetDefenderByStringId("ogre").Adopt();
            App.Get<CharacterManager>().GetDefenderByStringId("dragon").Adopt();
            // Each room's picker: the empty slot, then the ogre and the dragon.
            CollectionTests.Guard(run, 0, 2);
            CollectionTests.Guard(run, 1, 3);
            Assert.Equal("dragon", setup.GetAssignedDefender(0, 1).Id);
            // The charges are read before the audit so the check below shows the trap fired.
            int charges = trap.Charges;
            // One second after the start, the audit is raiding and exactly one raider is still
            // alive.
            Assert.True(App.Get<AuditManager>().StartAudit(0));
            run.Type("wait 1");
            Assert.Equal(Raid.State.Raiding, App.RaidManager.GetCurrentAudit().CurrentState);
            Assert.Equal(1, App.RaidManager.GetCurrentAudit().PlayersRemainingAlive);

            var audit = RunAudit(run);
            Assert.True(audit.IsDefeated());
            Assert.True(trap.Charges < charges);
            Assert.Equal(0, audit.CurrencyLost);
            // The win is counted as soon as the defenders win, before any screen closes.
            Assert.Equal(1, App.RaidManager.AuditRaidsWonThisPrestige);
            // The chest waits for the summary to close.
            Assert.Equal(0, Value(Currency.PremiumCurrency));
            run.Type("RaidSummaryScreen OkayButtonPressed", "wait 0.5");
            Assert.Equal(PopupType.ChestSummary, Shown);
            // The chest grants between 5 and 10 gems.
            Assert.InRange(Value(Currency.PremiumCurrency), 5, 10);
            run.Type("ChestOpenScreen Close", "wait 0.5");
            Assert.Equal(Raid.State.Inactive, audit.CurrentState);

            // After the restart the win count is still 1, so it was saved.
            using (run = Start(run.Restart()))
            {
                Assert.Equal(1, App.RaidManager.AuditRaidsWonThisPrestige);
                int earlier;
                Assert.Equal(1, App.Get<AuditManager>().DetermineAuditLegProgressionForEnvironment(0, out earlier));
                // Prestige pays for the win, 1*2/2*1 * 0.5 + 1*5, and resets the count.
                Assert.Equal(5, App.Get<PrestigeManager>().GetCurrentPrestigeReward().Audits);
                run.Type("PrestigeManager Prestige");
                Assert.Equal(0, App.RaidManager.TotalRaidsWonThisPrestige);
            }
        }

        [Fact]
        public void AnAuditNobodyStopsStealsATenthOfTheGoldForEachRaiderAtTheEndAndGivesNoChest()
        {
            using (var run = Start())
            {
                run.Type("TutorialManager Skip", "EnvironmentManager PurchaseRoom 0");
                var audits = App.Get<AuditManager>();
                // Too few rooms bought, and a location not bought.
                Assert.False(audits.StartAudit(0));
                Profile.Instance.GetWallet(Currency.SoftCurrency).Add(2000, EconomyTracking.Context.None);
                run.Type("EnvironmentManager PurchaseRoom 1");
                // Audit 1 is refused even with two rooms, because its location is not bought.
                Assert.False(audits.StartAudit(1));

                Assert.True(audits.StartAudit(0));
                // A second start while an audit runs is refused.
                Assert.False(audits.StartAudit(0));
                var audit = RunAudit(run);
                Assert.True(audit.IsVictorious());
                // The raiders reached every unlocked room.
                Assert.Equal(audit.Environment.RoomsUnlockedCount(), audit.RoomIndexReached);
                var steals = run.Log.Where(l => l.Contains("(Raid_Steal")).ToList();
                // One steal is logged for each of the two raiders.
                Assert.Equal(2, steals.Count);
                // About 1000 gold: a tenth, then a tenth of the rest.
                Assert.InRange(audit.CurrencyLost, 185, 215);
                Assert.Equal(0, App.RaidManager.AuditRaidsWonThisPrestige);
                var texts = UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Text>().Select(t => t.text).ToList();
                Assert.Contains("Raiders defeated: <color=#FF0000>0</color>/2", texts);
                Assert.Contains("Crypt audits", texts);

                run.Type("RaidSummaryScreen OkayButtonPressed", "wait 0.5");
                // No chest follows a lost audit, so no popup shows and gems stay at 0.
                Assert.Equal(PopupType.None, Shown);
                Assert.Equal(0, Value(Currency.PremiumCurrency));
                Assert.Equal(Raid.State.Inactive, audit.CurrentState);
            }
        }

        [Fact]
        public void PrestigingPaysForRoomsAndLevelsThenResetsGoldAndRoomsAndSavesAtOnce()
        {
            using (var run = Start())
            {
                // The 20000 gold covers three rooms and nine more levels of room 0.
                Profile.Instance.GetWallet(Currency.SoftCurrency).Add(20000, EconomyTracking.Context.None);
                run.Type("EnvironmentManager PurchaseRoom 0", "EnvironmentManager PurchaseRoom 1", "EnvironmentManager PurchaseRoom 2");
                // The context is shared and static, so MultiBuyValue goes back to 1 after the
                // nine-level buy.
                EnvironmentManager.Context.MultiBuyValue = 9;
                run.Type("EnvironmentManager PurchaseRoom 0");
                EnvironmentManager.Context.MultiBuyValue = 1;
                var reward = App.Get<PrestigeManager>().GetCurrentPrestigeReward();
                // Three rooms: floor(3*4/2*3 * 0.1); twelve levels: floor(12*13/2*12 * 0.01); no wins.
                Assert.Equal(1 + 9, reward.Upgrades);
                Assert.Equal(0, reward.Audits + reward.Raids);
                var scroll = UnityEngine.GameObject.Find("Scroll").GetComponent<UnityEngine.UI.Image>();
                // The scroll has no sprite until the prestige gives it one.
                Assert.Null(scroll.sprite);
                run.Type("PrestigeManager Prestige");
                Assert.Equal(10, Value(Currency.PrestigeCurrency));
                Assert.Equal("PrestigeScroll", scroll.sprite.name);
                // Gold returns to the profile default and no room levels remain.
                Assert.Equal(Profile.DefaultSoftCurrency, Value(Currency.SoftCurrency));
                Assert.Equal(0, App.Get<CurrencyGeneratorManager>().CalculateTotalRoomLevel());

                // Reloading from disk shows the prestige currency was written without a quit.
                KeyValueStorage.Load();
                Assert.Equal(10.0, (double)KeyValueStorage.GetValue("wallet:PrestigeCurrency", 0.0));
            }
        }

        /// <summary>Only the summary's own menu shows, and no text waits for its figures.</summary>
        static void ShowsOnly(string menu, string other)
        {
            Assert.NotNull(UnityEngine.GameObject.Find(menu));
            Assert.Null(UnityEngine.GameObject.Find(other));
            // A text still holding {0} would show a figure that was never formatted in.
            Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Text>(), t => t.text.Contains("{0}"));
        }

        [Fact]
        public void AWonAndALostAuditEachShowOnlyTheirOwnMenuWithItsTextsFilledAndTheLegsNumberedFromOne()
        {
            using (var run = Start())
            {
                run.Type("TutorialManager Skip", "EnvironmentManager PurchaseRoom 0", "UpdatableManager AddTime 3000", "EnvironmentManager PurchaseRoom 1", "AuditManager StartAudit 0");
                RunAudit(run);
                // With no defender placed, the first audit shows the defeated menu and not the
                // victory one.
                ShowsOnly("RaidSummaryDefeatedMenu", "RaidSummaryVictoryMenu");
                // The third day's chest brings the dragon, the last monster on the picker.
                run.Type("RaidSummaryScreen OkayButtonPressed", "DailyLoginManager DEBUG_SetNextRewardIndex 2", "DailyLoginManager ClaimReward", "wait 0.5", "ChestOpenScreen Close", "Room0 _SelectDefender", "wait 0.1");
                // The count of picker items gives the index of the last clone, the dragon.
                run.Type("DefenderSelectItem(Clone)#" + UnityEngine.Object.FindObjectsOfType<DefenderSelectItem>().Length + " Select", "AuditManager StartAudit 0");
                RunAudit(run);
                ShowsOnly("RaidSummaryVictoryMenu", "RaidSummaryDefeatedMenu");
                // The first audit won is the location's first: its slot reads 1, the next 2.
                var progress = UnityEngine.GameObject.Find("RaidSummaryVictoryMenu").transform.Find("AuditProgress").gameObject;
                // Each slot's number is read from its own Text under AuditProgress.
                Assert.Equal(new[] { "1", "2" }, new[] { GameRun.Text(progress, "RaidNumber1"), GameRun.Text(progress, "RaidNumber2") });
            }
        }
    }
}
