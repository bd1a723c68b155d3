using System;
using System.Collections.Generic;
using System.Linq;
using Clicker.Core;
using System.Reflection;
using MelriLor.Store;
using MelriLor.Store.IAP;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Purchases through PurchaseManager, subscriptions and monthly cards, against the server
    /// stand-in (which refuses every receipt) and the billing stand-in (unpaid unless a test pays).
    /// </summary>
    public sealed class PurchaseTests : ServerTests
    {
        const string NoRemoteVerification = "{\"m_androidSettings\": {\"m_remoteVerification\": false}}";

        static double Gems { get { return Profile.Instance.GetWallet(Currency.PremiumCurrency).Value; } }
        static PopupType Shown { get { return App.Get<SceneTransitionManager>().CurrentPopupOrSectionType; } }

        static StoreProduct Product(string id)
        {
            StoreProduct product;
            Assert.True(App.Get<PurchaseManager>().TryGetProduct(id, out product));
            return product;
        }

        void MoveClocks(TimeSpan offset)
        {
            m_server.ClockOffset += offset;
            DKCTime.SyncServerTime(DateTime.UtcNow + m_server.ClockOffset);
        }

        /// <summary>
        /// Starts the game as a new process would: the store plugin's messages and PurchaseManager's
        /// events have no listeners from earlier starts (the tests all run in one process).
        /// </summary>
        static GameRun StartAnew(GameRun earlier = null)
        {
            if (earlier != null) earlier.Dispose();
            foreach (var type in new[] { typeof(AndroidStoreInterface), typeof(PurchaseManager) })
            {
                foreach (var field in type.GetFields(BindingFlags.NonPublic | BindingFlags.Static))
                {
                    if (typeof(Delegate).IsAssignableFrom(field.FieldType)) field.SetValue(null, null);
                }
            }
            return Start(new GameRun(earlier == null ? null : earlier.SaveFolder));
        }

        public override void Dispose()
        {
            com.melrilor.AndroidStore.AccountPays = false;
            base.Dispose();
        }

        [Fact]
        public void APurchaseEndsRefusedUnpaidAndGrantsNoChest()
        {
            using (var run = StartAnew())
            {
                var failures = new List<string>();
                Action<string> failed = failures.Add;
                PurchaseManager.PurchaseFailed += failed;
                try
                {
                    Chest chest;
                    Assert.True(PurchaseManager.LoadChestFromProduct(Product("ChestBundle1"), out chest));
                    App.Get<PurchaseManager>().PurchaseProductWithChest(Product("ChestBundle1"), chest);
                    Assert.True(App.Get<PurchaseManager>().IsProcessingTransaction);
                    Assert.False(Profile.Instance.IsEnabled);
                    run.Type("wait 0.2");
                }
                finally
                {
                    PurchaseManager.PurchaseFailed -= failed;
                }
                Assert.Equal(new[] { "Purchase cancelled: the account has no way to pay" }, failures);
                Assert.False(App.Get<PurchaseManager>().IsProcessingTransaction);
                Assert.True(Profile.Instance.IsEnabled);
                Assert.Equal(PopupType.None, Shown);
                Assert.Equal(0, Gems);
                Assert.DoesNotContain(App.Get<CharacterManager>().Collectables, c => c.IsOwned);
            }
        }

        [Fact]
        public void APaidPurchaseIsRefusedByTheReceiptCheckAndGrantedWhenRemoteVerificationIsOff()
        {
            com.melrilor.AndroidStore.AccountPays = true;
            var run = StartAnew();
            App.Get<PurchaseManager>().PurchaseProduct(Product("GemPack1"));
            run.Type("wait 0.5");
            Assert.Contains(run.Log, l => l.StartsWith("Error: Could not verify purchase: GemPack1"));
            Assert.Equal(PopupType.ErrorMessage, Shown);
            Assert.Equal(0, Gems);

            m_server.SetRemoteConfig(12, "RemoteSettings", NoRemoteVerification);
            using (run = StartAnew(run))
            {
                var awarded = new List<string>();
                Action<StoreProduct, Chest, RewardDefinition> award = (p, c, r) => awarded.Add(p.Identifier + " " + r.ID);
                PurchaseManager.PurchaseAwarded += award;
                try
                {
                    App.Get<PurchaseManager>().PurchaseProduct(Product("GemPack1"));
                    run.Type("wait 0.5");
                    Assert.Equal(PopupType.ThankYou, Shown);
                    Assert.Equal(0, Gems);
                    run.Type("ThankYouPopup Close", "wait 0.5");
                }
                finally
                {
                    PurchaseManager.PurchaseAwarded -= award;
                }
                Assert.Equal(new[] { "GemPack1 GemPack1" }, awarded);
                Assert.Equal(100, Gems);
                Assert.Contains(run.Log, l => l.StartsWith("Analytics event Real Purchase Success Type=gempack_1 Category=Gems"));
                Assert.False(App.Get<PurchaseManager>().IsProcessingTransaction);
            }
        }

        [Fact]
        public void TheOfferPopupShowsItsBundlesPriceAndItsPurchaseIsRefusedUnpaid()
        {
            m_server.AddMessage(1000, "{\"guid\": \"lto\", \"data\": {\"message_type_enum\": 4, \"event_id\": \"lto_imp_week\", \"product_id\": \"LTOImpWeek\"}}");
            using (var run = StartAnew())
            {
                run.Type("SceneTransitionManager ShowPopup LimitedTimeOffer", "wait 0.1");
                Assert.Equal("$1.99", UnityEngine.GameObject.Find("OfferVisuals").transform.Find("Chest/Price").GetComponent<UnityEngine.UI.Text>().text);
                run.Type("OfferVisuals _Purchase", "wait 0.5");
                Assert.Contains("Warning: StoreManager: purchase failed: Purchase cancelled: the account has no way to pay", run.Log);
            }
        }

        [Fact]
        public void NoPurchaseStartsWhileAnotherIsUnderWay()
        {
            using (var run = StartAnew())
            {
                App.Get<PurchaseManager>().PurchaseProduct(Product("GemPack1"));
                App.Get<PurchaseManager>().PurchaseProduct(Product("MonthlyCard"));
                run.Type("wait 0.2");
                Assert.Equal(new[] { "StoreManager: purchasing GemPack1 GemPack1" }, run.Log.Where(l => l.StartsWith("StoreManager: purchasing")));
            }
        }

        [Fact]
        public void ASubscriptionWithServerTimesRunsItsSpellWhileActiveAndIsDroppedOnceExpiredAndRefused()
        {
            using (var run = StartAnew())
            {
                run.Type("EnvironmentManager PurchaseRoom 0");
                var subscriptions = App.Get<SubscriptionManager>();
                var changes = new List<bool>();
                subscriptions.SubscriptionChanged += (id, active) => changes.Add(active);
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

                MoveClocks(TimeSpan.FromDays(2));
                run.Type("UpdatableManager AddTime 1", "wait 0.5");
                Assert.Contains(run.Log, l => l.StartsWith("Error: Could not re-verify purchase: InvestmentScheme"));
                Assert.Null(subscriptions.GetSubscription("InvestmentScheme"));
                Assert.False(subscriptions.AnyAreActive);
                Assert.Equal(new[] { true, false }, changes);
                Assert.Equal(1, App.Get<CurrencyGeneratorManager>().CalculateTotalMultipliedOutputPerSecond(MultiplierTypes.AllOnline), 4);
            }
        }

        [Fact]
        public void AMonthlyCardPaysOneInboxMessageADueDayAndEndsAtZeroDays()
        {
            com.melrilor.AndroidStore.AccountPays = true;
            m_server.SetRemoteConfig(12, "RemoteSettings", NoRemoteVerification);
            using (var run = StartAnew())
            {
                App.Get<PurchaseManager>().PurchaseProduct(Product("MonthlyCard"));
                run.Type("wait 0.5", "ThankYouPopup Close", "wait 0.5");
                var cards = App.Get<MonthlyCardManager>();
                var card = cards.GetMonthlyCard("MonthlyCard");
                Assert.Equal(30, card.DailyRewardsRemaining);
                Assert.Equal(30, App.Get<MonthlyGemCardManager>().DailyRewardsRemaining);
                Func<List<IInboxMessage>> messages = () => App.Get<InboxManager>().GetMessages(InboxMessageType.CustomerSupport);

                run.Type("UpdatableManager AddTime 1");
                Assert.Empty(messages());
                MoveClocks(TimeSpan.FromDays(1.01));
                run.Type("UpdatableManager AddTime 1", "UpdatableManager AddTime 1");
                var message = Assert.Single(messages());
                Assert.IsType<ClientOnlyInboxMessage>(message);
                Assert.Equal("chest_gold", message.Get(InboxManager.Fields.ChestID, string.Empty));
                Assert.True(message.IsBoolToggled(InboxManager.Fields.MonthlyCardReward));
                Assert.Equal(29, card.DailyRewardsRemaining);

                MoveClocks(TimeSpan.FromDays(29.5));
                run.Type("UpdatableManager AddTime 1");
                Assert.Equal(30, messages().Count);
                Assert.Equal(0, card.DailyRewardsRemaining);
                Assert.Null(cards.GetMonthlyCard("MonthlyCard"));
                Assert.Equal(0, App.Get<MonthlyGemCardManager>().DailyRewardsRemaining);
            }
        }

        [Fact]
        public void APaidMonthlyCardAndSubscriptionLoadAfterARestartAndKeepTheirPerks()
        {
            com.melrilor.AndroidStore.AccountPays = true;
            m_server.SetRemoteConfig(12, "RemoteSettings", NoRemoteVerification);
            var run = StartAnew();
            run.Type("EnvironmentManager PurchaseRoom 0");
            App.Get<PurchaseManager>().PurchaseProduct(Product("MonthlyCard"));
            run.Type("wait 0.5", "ThankYouPopup Close", "wait 0.5");
            // The receipt check, which the server stand-in refuses, would give these times.
            var times = new Dictionary<string, object> { { "start_timestamp", DKCTime.UtcNowTimestamp }, { "expiry_timestamp", DKCTime.UtcNowTimestamp + DKCTime.SECONDS_PER_DAY } };
            App.Get<SubscriptionManager>().AddSubscription(Subscription.ConstructFromDataTree("InvestmentScheme", "{\"orderId\": \"GPA.1\"}", times));
            // PERK_GOLD: a tenth more gold.
            Assert.Equal(1.1, App.Get<CurrencyGeneratorManager>().CalculateTotalMultipliedOutputPerSecond(MultiplierTypes.AllOnline), 4);
            using (run = StartAnew(run))
            {
                Assert.True(App.HasInitialized);
                Assert.True(App.Get<SubscriptionManager>().IsActive("InvestmentScheme"));
                Assert.Equal(1.1, App.Get<CurrencyGeneratorManager>().CalculateTotalMultipliedOutputPerSecond(MultiplierTypes.AllOnline), 4);
                Assert.DoesNotContain(run.Log, l => l.Contains("No spell definition found"));
            }
        }

        [Fact]
        public void APaidMonthlyCardsPerkRaisesTheGoldRate()
        {
            com.melrilor.AndroidStore.AccountPays = true;
            m_server.SetRemoteConfig(12, "RemoteSettings", NoRemoteVerification);
            using (var run = StartAnew())
            {
                run.Type("EnvironmentManager PurchaseRoom 0");
                App.Get<PurchaseManager>().PurchaseProduct(Product("MonthlyCard"));
                run.Type("wait 0.5", "ThankYouPopup Close", "wait 3");
                Assert.True(App.Get<CurrencyGeneratorManager>().CalculateTotalMultipliedOutputPerSecond(MultiplierTypes.AllOnline) > 1);
            }
        }
    }
}
