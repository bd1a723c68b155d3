/*
 * Buys products through PurchaseManager and the subscription and monthly card managers against the
 * local server, whose receipt check fails. Payment is decided by the static
 * AndroidStore.AccountPays switch. Tests set AccountPays and the remote config before Start, buy
 * by calls or typed UI commands, then read Gems, the shown popup and the log. MoveClocks moves the
 * server clock and the game's synced clock together. Dispose clears AccountPays so it does not
 * carry into later tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Clicker.Core;
using MelriLor.Store;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Purchases through PurchaseManager, subscriptions and monthly cards, against the server
    /// stand-in (which refuses every receipt) and the billing stand-in (unpaid unless a test pays).
    /// </summary>
    public sealed class PurchaseTests : ServerTests
    {
        /// <summary>
        /// Remote settings that turn off Android remote verification, so a paid purchase is granted
        /// without the server's receipt check.
        /// </summary>
        const string NoRemoteVerification = "{\"m_androidSettings\": {\"m_remoteVerification\": false}}";

        static double Gems { get { return Profile.Instance.GetWallet(Currency.PremiumCurrency).Value; } }
        static PopupType Shown { get { return App.Get<SceneTransitionManager>().CurrentPopupOrSectionType; } }

        /// <summary>
        /// Asserts that the product exists, so a wrong id fails here and not later inside
        /// PurchaseProduct.
        /// </summary>
        static StoreProduct Product(string id)
        {
            StoreProduct product;
            Assert.True(App.Get<PurchaseManager>().TryGetProduct(id, out product));
            return product;
        }

        /// <summary>
        /// Offsets add up across calls. Syncing DKCTime to the shifted time keeps client and server
        /// on the same clock, so due days and expiries are judged alike.
        /// </summary>
        void MoveClocks(TimeSpan offset)
        {
            m_server.ClockOffset += offset;
            DKCTime.SyncServerTime(DateTime.UtcNow + m_server.ClockOffset);
        }

        public override void Dispose()
        {
            // Reset before the base class disposes, because the switch is static.
            com.melrilor.AndroidStore.AccountPays = false;
            base.Dispose();
        }

        [Fact]
        public void APaidPurchaseIsRefusedByTheReceiptCheckAndGrantedWhenRemoteVerificationIsOff()
        {
            // Billing succeeds here, so the refusal in the log comes from the receipt check.
            com.melrilor.AndroidStore.AccountPays = true;
            var run = Start();
            App.Get<PurchaseManager>().PurchaseProduct(Product("GemPack1"));
            run.Type("wait 0.5");
            Assert.Contains(run.Log, l => l.StartsWith("Error: Could not verify purchase: GemPack1"));
            Assert.Equal(PopupType.ErrorMessage, Shown);
            // Nothing is granted when verification fails.
            Assert.Equal(0, Gems);

            m_server.SetRemoteConfig(12, "RemoteSettings", NoRemoteVerification);
            // The new remote config takes effect on this restart over the same save.
            using (run = Start(run.Restart()))
            {
                App.Get<PurchaseManager>().PurchaseProduct(Product("GemPack1"));
                run.Type("wait 0.5");
                Assert.Equal(PopupType.ThankYou, Shown);
                // Gems are granted only when the ThankYou popup closes: 0 while it shows, 100
                // after.
                Assert.Equal(0, Gems);
                run.Type("ThankYouPopup Close", "wait 0.5");
                Assert.Equal(100, Gems);
                Assert.Contains(run.Log, l => l.StartsWith("Analytics event Real Purchase Success Type=gempack_1 Category=Gems"));
                // The transaction is finished, so a new purchase could start.
                Assert.False(App.Get<PurchaseManager>().IsProcessingTransaction);
            }
        }

        [Fact]
        public void TheOfferPopupShowsItsBundlesPriceAndBuysIt()
        {
            // A server inbox message for user 1000 carries the offer's event and product ids,
            // which the LimitedTimeOffer popup shows and sells.
            m_server.AddMessage(1000, "{\"guid\": \"lto\", \"data\": {\"message_type_enum\": 4, \"event_id\": \"lto_imp_week\", \"product_id\": \"LTOImpWeek\"}}");
            using (var run = Start())
            {
                run.Type("SceneTransitionManager ShowPopup LimitedTimeOffer", "wait 0.1");
                Assert.Equal("$1.99", GameRun.Text(UnityEngine.GameObject.Find("OfferVisuals"), "Chest/Price"));
                // The popup's purchase action starts buying LTOImpWeek, as the log line shows.
                run.Type("OfferVisuals _Purchase");
                Assert.Contains(run.Log, l => l.StartsWith("StoreManager: purchasing LTOImpWeek"));
            }
        }

        [Fact]
        public void NoPurchaseStartsWhileAnotherIsUnderWay()
        {
            using (var run = Start())
            {
                App.Get<PurchaseManager>().PurchaseProduct(Product("GemPack1"));
                // This second call comes while the first purchase is still being processed and
                // starts nothing.
                App.Get<PurchaseManager>().PurchaseProduct(Product("MonthlyCard"));
                run.Type("wait 0.2");
                // Exactly one "purchasing" line is logged, and it is for GemPack1.
                Assert.Equal(new[] { "StoreManager: purchasing GemPack1 GemPack1" }, run.Log.Where(l => l.StartsWith("StoreManager: purchasing")));
            }
        }

        [Fact]
        public void ASubscriptionWithServerTimesRunsItsSpellWhileActiveAndIsDroppedOnceExpiredAndRefused()
        {
            using (var run = Start())
            {
                run.Type("EnvironmentManager PurchaseRoom 0");
                var subscriptions = App.Get<SubscriptionManager>();
                var changes = new List<bool>();
                subscriptions.SubscriptionChanged += (id, active) => changes.Add(active);
                // Start one day back and expiry one day ahead, so the subscription is active now.
                var times = new Dictionary<string, object>
                {
                    { "start_timestamp", DKCTime.UtcNowTimestamp - DKCTime.SECONDS_PER_DAY },
                    { "expiry_timestamp", DKCTime.UtcNowTimestamp + DKCTime.SECONDS_PER_DAY },
                };
                var subscription = Subscription.ConstructFromDataTree("InvestmentScheme", "{\"orderId\": \"GPA.1\"}", times);
                Assert.Equal(SubscriptionManager.AddSubscriptionResult.NewSub, subscriptions.AddSubscription(subscription));
                Assert.True(subscriptions.IsActive("InvestmentScheme"));
                // PERK_GOLD: a tenth more gold.
                Assert.Equal(1.1, App.Get<CurrencyGeneratorManager>().CalculateTotalMultipliedOutputPerSecond(MultiplierTypes.AllOnline), 4);

                // Two days forward passes the expiry. The re-check is refused, the subscription is
                // removed, and SubscriptionChanged fires false after the earlier true.
                MoveClocks(TimeSpan.FromDays(2));
                run.Type("UpdatableManager AddTime 1", "wait 0.5");
                Assert.Contains(run.Log, l => l.StartsWith("Error: Could not re-verify purchase: InvestmentScheme"));
                Assert.Null(subscriptions.GetSubscription("InvestmentScheme"));
                Assert.False(subscriptions.AnyAreActive);
                Assert.Equal(new[] { true, false }, changes);
                // Without the perk the gold rate falls back to 1.
                Assert.Equal(1, App.Get<CurrencyGeneratorManager>().CalculateTotalMultipliedOutputPerSecond(MultiplierTypes.AllOnline), 4);
            }
        }

        [Fact]
        public void AMonthlyCardRaisesTheGoldRateAndPaysOneInboxMessageADueDayWhichIsKeptAndEndsAtZeroDays()
        {
            com.melrilor.AndroidStore.AccountPays = true;
            m_server.SetRemoteConfig(12, "RemoteSettings", NoRemoteVerification);
            var run = Start();
            // Buys the card through the store UI: buy a room, open the store, purchase, close the
            // ThankYou popup, then refresh the section so it shows 30 days.
            run.Type("EnvironmentManager PurchaseRoom 0", "SceneTransitionManager ShowPopup Store", "wait 0.1", "MonthlyCard Purchase", "wait 0.5", "ThankYouPopup Close", "wait 0.5", "StoreSection Refresh");
            Assert.Equal("30", GameRun.Text(UnityEngine.GameObject.Find("MonthlyCard"), "Days"));
            // Only the investment plan's card makes an investor.
            Assert.False(App.Get<InvestorManager>().IsInvestor);
            var cards = App.Get<MonthlyCardManager>();
            var card = cards.GetMonthlyCard("MonthlyCard");
            Assert.Equal(30, card.DailyRewardsRemaining);
            Assert.Equal(30, App.Get<MonthlyGemCardManager>().DailyRewardsRemaining);
            Func<List<IInboxMessage>> messages = () => App.Get<InboxManager>().GetMessages(InboxMessageType.CustomerSupport);

            // Within the purchase day no reward is due yet.
            run.Type("UpdatableManager AddTime 1");
            Assert.Empty(messages());
            // The card's perk raises the gold rate.
            run.Type("wait 3");
            Assert.True(App.Get<CurrencyGeneratorManager>().CalculateTotalMultipliedOutputPerSecond(MultiplierTypes.AllOnline) > 1);
            // Just over one day forward makes one day due. Two ticks still give exactly one
            // message, so a due day is paid once, and 30 falls to 29.
            MoveClocks(TimeSpan.FromDays(1.01));
            run.Type("UpdatableManager AddTime 1", "UpdatableManager AddTime 1");
            var message = Assert.Single(messages());
            Assert.IsType<ClientOnlyInboxMessage>(message);
            Assert.Equal("chest_gold", message.Get(InboxManager.Fields.ChestID, string.Empty));
            Assert.True(message.IsBoolToggled(InboxManager.Fields.MonthlyCardReward));
            Assert.Equal(29, card.DailyRewardsRemaining);

            // 29.5 more days makes 30.51 in all, so the remaining 29 days fall due at once: 30
            // messages. The card reaches 0, is removed, and the gem card reads 0 too.
            MoveClocks(TimeSpan.FromDays(29.5));
            run.Type("UpdatableManager AddTime 1");
            Assert.Equal(30, messages().Count);
            Assert.Equal(0, card.DailyRewardsRemaining);
            Assert.Null(cards.GetMonthlyCard("MonthlyCard"));
            Assert.Equal(0, App.Get<MonthlyGemCardManager>().DailyRewardsRemaining);
            // Inbox messages are saved, so all 30 are still there after a restart.
            using (run = Start(run.Restart()))
            {
                Assert.Equal(30, messages().Count);
            }
        }

        [Fact]
        public void APaidMonthlyCardAndSubscriptionLoadAfterARestartAndKeepTheirPerks()
        {
            com.melrilor.AndroidStore.AccountPays = true;
            m_server.SetRemoteConfig(12, "RemoteSettings", NoRemoteVerification);
            var run = Start();
            run.Type("EnvironmentManager PurchaseRoom 0");
            App.Get<PurchaseManager>().PurchaseProduct(Product("MonthlyCard"));
            run.Type("wait 0.5", "ThankYouPopup Close", "wait 0.5");
            // The receipt check, which the server stand-in refuses, would give these times.
            var times = new Dictionary<string, object> { { "start_timestamp", DKCTime.UtcNowTimestamp - 60 }, { "expiry_timestamp", DKCTime.UtcNowTimestamp + DKCTime.SECONDS_PER_DAY } };
            App.Get<SubscriptionManager>().AddSubscription(Subscription.ConstructFromDataTree("InvestmentScheme", "{\"orderId\": \"GPA.1\"}", times));
            // PERK_GOLD: a tenth more gold.
            Assert.Equal(1.1, App.Get<CurrencyGeneratorManager>().CalculateTotalMultipliedOutputPerSecond(MultiplierTypes.AllOnline), 4);
            // After the restart both items load from the save. The gold rate is 1.1 again, and no
            // spell definition is missing in the log.
            using (run = Start(run.Restart()))
            {
                Assert.True(App.HasInitialized);
                Assert.True(App.Get<SubscriptionManager>().IsActive("InvestmentScheme"));
                Assert.Equal(1.1, App.Get<CurrencyGeneratorManager>().CalculateTotalMultipliedOutputPerSecond(MultiplierTypes.AllOnline), 4);
                Assert.DoesNotContain(run.Log, l => l.Contains("No spell definition found"));
            }
        }
    }
}
