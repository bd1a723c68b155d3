/*
 * Tests the store's product catalogue and purchasing against m_server, whose remote config can
 * supply a catalogue. BackendCatalogue builds that catalogue from the shipped json. The tests
 * check which version is accepted, which prices are shown, what is restored on the next start, and
 * that a refused purchase changes nothing.
 */
using System;
using System.IO;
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

        /// <summary>The backend's catalogue: the shipped products and one of its own.</summary>
        static string BackendCatalogue(int version)
        {
            // Rewrites the file's version 7 to the given version and puts BackendPack first in the
            // products array; both replacements must match the file's text exactly, spacing
            // included, or the text passes through unchanged.
            return File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "Data", "ProductCatalogue.json")).Replace("\"version\": 7", "\"version\": " + version)
                .Replace("\"products\": [", "\"products\": [{\"identifier\": \"BackendPack\", \"category\": \"Gems\", \"consumable\": true, \"properties\": {\"reward_id\": \"GemPack1\"},"
                    + " \"purchasing\": [{\"name\": \"BackendPack\", \"GooglePlay\": \"backend_pack\"}]},");
        }

        [Fact]
        public void TheBackendCatalogueLoadsWithStorePricesAndIsReloadedFromTheProfileNextStart()
        {
            // Version 7, the shipped file's own, is accepted and the catalogue's state becomes
            // Latest.
            m_server.SetRemoteConfig(12, "ProductCatalogue", BackendCatalogue(7));
            var run = Start();
            Assert.Equal(ProductCatalogue.CatalogueState.Latest, Catalogue.State);
            var pricing = Catalogue["BackendPack"].PurchaseInformation.Pricing;
            Assert.Equal("$1.99", pricing.GetLocalisedPrice());
            Assert.Equal(1.99m, pricing.GetPrice());

            // Next start without the backend: the saved product is back, and the shipped catalogue,
            // which does not list it, leaves it disabled.
            m_server.Dispose();
            using (run = Start(run.Restart()))
            {
                Assert.False(Catalogue["BackendPack"].Enabled);
                // The product's store identifier comes back from the saved profile even though the
                // product is disabled.
                Assert.Equal("backend_pack", Catalogue["BackendPack"].PurchaseInformation.ProductIdentifier);
                Assert.True(Catalogue["GemPack1"].Enabled);
                Assert.Equal("$4.99", Catalogue["ChestBundle1"].PurchaseInformation.Pricing.GetLocalisedPrice());
            }
        }

        [Fact]
        public void AfterARejectedBackendCatalogueTheSavedProductsArePriced()
        {
            var run = Start();
            // Version 6 differs from the shipped 7, so on the next start the backend catalogue is
            // ignored and logged as a version mismatch.
            m_server.SetRemoteConfig(12, "ProductCatalogue", BackendCatalogue(6));
            using (run = Start(run.Restart()))
            {
                Assert.Contains("ProductCatalogue: load failed, version mismatch - catalogue ignored", run.Log);
                // Even after the rejection, the saved products still receive prices.
                Assert.Equal("$4.99", Catalogue["ChestBundle1"].PurchaseInformation.Pricing.GetLocalisedPrice());
            }
        }

        [Fact]
        public void APurchaseIsRefusedUnpaidAndNothingIsGrantedOrSavedAsBought()
        {
            using (var run = Start())
            {
                run.Type("SceneTransitionManager ShowPopup Store", "wait 0.1");
                Assert.Equal("$0.99", GameRun.Text(UnityEngine.GameObject.Find("GemPack1"), "Price"));
                // The purchase is cancelled for lack of a payment method; the premium wallet stays
                // at 0 and no purchase key for GemPack1 is stored.
                run.Type("GemPack1 Purchase", "wait 0.5");
                Assert.Contains("Warning: StoreManager: purchase failed: Purchase cancelled: the account has no way to pay", run.Log);
                Assert.Equal(0, App.Get<Profile>().GetWallet(Currency.PremiumCurrency).Value);
                Assert.False(KeyValueStorage.Contains("st:pc:GemPack1"));
            }
        }
    }
}
