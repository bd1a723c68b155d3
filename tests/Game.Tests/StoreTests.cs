using System;
using System.Collections.Generic;
using MelriLor.Core;
using MelriLor.Core.Storage;
using MelriLor.Store;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The store against the server stand-in (its remote config holds the catalogue) and the Play
    /// Store plugin stand-in, which lists prices and never takes payment.
    /// </summary>
    public sealed class StoreTests : ServerTests
    {
        static ProductCatalogue Catalogue
        {
            get { return Singleton<StoreManager>.Instance.Catalogue; }
        }

        static string BackendCatalogue(int version)
        {
            return "{\"version\": " + version + ", \"verifyPurchases\": true, \"products\": [{\"identifier\": \"BackendPack\", \"category\": \"Gems\", \"consumable\": true,"
                + " \"properties\": {\"reward_id\": \"GemPack1\"}, \"purchasing\": [{\"name\": \"BackendPack\", \"GooglePlay\": \"gempack_1\"}]}]}";
        }

        [Fact]
        public void TheBackendCatalogueLoadsWithStorePricesAndIsReloadedFromTheProfileNextStart()
        {
            m_server.SetRemoteConfig(12, "ProductCatalogue", BackendCatalogue(7));
            var run = Start();
            Assert.Equal(ProductCatalogue.CatalogueState.Latest, Catalogue.State);
            var pricing = Catalogue["BackendPack"].PurchaseInformation.Pricing;
            Assert.Equal("$0.99", pricing.GetLocalisedPrice());
            Assert.Equal(0.99m, pricing.GetPrice());
            Assert.Null(Catalogue["GemPack1"]);

            // Next start without the backend: the saved product is back, and the shipped catalogue,
            // which does not list it, leaves it disabled.
            m_server.Dispose();
            using (run = Start(run.Restart()))
            {
                Assert.False(Catalogue["BackendPack"].Enabled);
                Assert.Equal("gempack_1", Catalogue["BackendPack"].PurchaseInformation.ProductIdentifier);
                Assert.True(Catalogue["GemPack1"].Enabled);
                Assert.Equal("$4.99", Catalogue["ChestBundle1"].PurchaseInformation.Pricing.GetLocalisedPrice());
            }
        }

        [Fact]
        public void ABackendCatalogueOfAnotherVersionIsIgnored()
        {
            m_server.SetRemoteConfig(12, "ProductCatalogue", BackendCatalogue(6));
            using (var run = Start())
            {
                Assert.Contains("ProductCatalogue: load failed, version mismatch - catalogue ignored", run.Log);
                Assert.Null(Catalogue["BackendPack"]);
                Assert.Empty(Catalogue.Products);
            }
        }

        [Fact]
        public void AfterARejectedBackendCatalogueTheSavedProductsArePriced()
        {
            var run = Start();
            m_server.SetRemoteConfig(12, "ProductCatalogue", BackendCatalogue(6));
            using (run = Start(run.Restart()))
            {
                Assert.Contains("ProductCatalogue: load failed, version mismatch - catalogue ignored", run.Log);
                Assert.Equal("$4.99", Catalogue["ChestBundle1"].PurchaseInformation.Pricing.GetLocalisedPrice());
            }
        }

        [Fact]
        public void APurchaseIsRefusedUnpaidAndNothingIsGrantedOrSavedAsBought()
        {
            using (var run = Start())
            {
                var failures = new List<string>();
                var successes = new List<Transaction>();
                Action<string> failed = failures.Add;
                Action<Transaction> succeeded = successes.Add;
                StoreManager.PurchaseFailed += failed;
                StoreManager.PurchaseSucceeded += succeeded;
                var gems = App.Get<Profile>().GetWallet(Currency.PremiumCurrency).Value;
                try
                {
                    var product = Catalogue["GemPack1"];
                    run.Type("SceneTransitionManager ShowPopup Store", "wait 0.1");
                    Assert.Equal("$0.99", UnityEngine.GameObject.Find("GemPack1").transform.Find("Price").GetComponent<UnityEngine.UI.Text>().text);
                    run.Type("GemPack1 Purchase", "wait 0.5");
                    Assert.Equal(new[] { "Purchase cancelled: the account has no way to pay" }, failures);
                    Assert.Empty(successes);
                    Assert.Equal(0, product.PurchaseCount);
                }
                finally
                {
                    StoreManager.PurchaseFailed -= failed;
                    StoreManager.PurchaseSucceeded -= succeeded;
                }
                Assert.Equal(gems, App.Get<Profile>().GetWallet(Currency.PremiumCurrency).Value);
                Assert.False(KeyValueStorage.Contains("st:pc:GemPack1"));
            }
        }

        [Fact]
        public void RestoringPurchasesFindsNoOwnedProductAndFinishes()
        {
            using (var run = Start())
            {
                Assert.Contains("StoreManager: prices received", run.Log);
                Assert.Contains("StoreManager: restore purchases finished", run.Log);
                Assert.DoesNotContain(run.Log, line => line.StartsWith("StoreManager: purchase succeeded"));
            }
        }
    }
}
