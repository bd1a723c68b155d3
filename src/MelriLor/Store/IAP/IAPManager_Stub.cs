/*
 * A store manager that completes every request at once on the caller's thread. It is always ready
 * and product info succeeds immediately. Purchases and restores raise PurchaseSucceeded without
 * contacting any store, and since FinishTransaction is not overridden, PurchaseFinished is never
 * raised.
 */
namespace MelriLor.Store.IAP
{
    public class IAPManager_Stub : IAPManager
    {
        public IAPManager_Stub(ProductCatalogue products) : base(products)
        {
        }

        public override bool StoreReady
        {
            get 
            {
                return true;
            }
        }

        public override void RequestInfoForProducts()
        {
            OnProductInformationRequestSucceeded();
        }

        public override bool PurchaseProduct(StoreProduct product, Purchasing purchasing)
        {
            // The bundle name comes from the given Purchasing, or otherwise from the product's
            // PurchaseInformation. The builder here sets no identifier or receipt.
            string bundle = purchasing != null ? purchasing.Name : product.PurchaseInformation.Name;

            Transaction transaction =
                new Transaction.Builder().
                SetProduct(product).
                SetBundleName(bundle).
                Build();

            OnPurchaseSucceeded(transaction);

            return true;
        }

        public override void RestorePurchases()
        {
            foreach (StoreProduct product in Catalogue.Products)
            {
                // Only non-consumables are restored, each as a transaction with just its product
                // set.
                if (product.Consumable == false)
                {
                    Transaction transaction =
                    new Transaction.Builder().
                    SetProduct(product).
                    Build();

                    OnPurchaseSucceeded(transaction);
                }
            }

            OnRestorePurchasesFinished();
        }
    }
}
