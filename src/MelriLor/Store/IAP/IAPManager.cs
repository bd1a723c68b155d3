/*
 * Base store manager for in-app purchases: it holds the ProductCatalogue, defines the operations a
 * store backend overrides, and publishes results through events. Derived managers start work in
 * Init, RequestInfoForProducts, PurchaseProduct and RestorePurchases. They report outcomes by
 * calling the protected On methods, each of which raises its event only when a handler is
 * attached. The base implementations do nothing, report Google Play, leave the store not ready and
 * decline the App Store promotion features.
 */
using System.Collections.Generic;

namespace MelriLor.Store.IAP
{
    public class IAPManager
    {
        public ProductCatalogue Catalogue { get; set; }

        /// <summary>
        /// The constructor sets this to false; derived classes may override the getter to compute
        /// readiness instead.
        /// </summary>
        public virtual bool StoreReady { get; protected set; }
        public virtual StoreType Store { get { return StoreType.GooglePlay; } }

        public IAPManager(ProductCatalogue products)
        {
            Catalogue = products;
            StoreReady = false;
            m_restoringPurchases = false;
        }

        public virtual void Init()
        {
        }

        public virtual void RequestInfoForProducts()
        {
        }

        /// <summary>
        /// The base version starts nothing and returns true.
        /// </summary>
        public virtual bool PurchaseProduct(StoreProduct product, Purchasing purchasing)
        {
            return true;
        }

        public virtual void RestorePurchases()
        {
        }

        /// <summary>
        /// This does nothing here, so PurchaseFinished is raised only by overrides that call
        /// OnPurchaseFinished.
        /// </summary>
        public virtual void FinishTransaction(Transaction transaction)
        {
        }

        /// <summary>
        /// Flattens every ProductIdentifier from each product's ProductPurchasing list, in
        /// catalogue order. Duplicates and empty identifiers are kept, and a null Catalogue throws.
        /// </summary>
        protected List<string> GetStoreIdentifiers()
        {
            var list = new List<string>();

            foreach (var product in Catalogue.Products)
            {
                list.AddRange(product.ProductPurchasing.ConvertAll(x => x.ProductIdentifier));
            }

            return list;
        }

        public event System.Action ProductInformationRequestSucceeded;
        /// <summary>
        /// The null check skips raising the event when no handler is attached; the same pattern
        /// repeats for each event below.
        /// </summary>
        protected virtual void OnProductInformationRequestSucceeded()
        {
            if (ProductInformationRequestSucceeded != null)
            {
                ProductInformationRequestSucceeded();
            }
        }

        public event System.Action<string> ProductInformationRequestFailed;
        protected virtual void OnProductInformationRequestFailed(string error)
        {
            if (ProductInformationRequestFailed != null)
            {
                ProductInformationRequestFailed(error);
            }
        }

        public event System.Action<Transaction> PurchaseSucceeded;
        protected virtual void OnPurchaseSucceeded(Transaction transaction)
        {
            if (PurchaseSucceeded != null)
            {
                PurchaseSucceeded(transaction);
            }
        }

        public event System.Action<Transaction> PurchaseFinished;
        protected virtual void OnPurchaseFinished(Transaction transaction)
        {
            if (PurchaseFinished != null)
            {
                PurchaseFinished(transaction);
            }
        }

        public event System.Action<string> PurchaseFailed;
        protected virtual void OnPurchaseFailed(string error)
        {
            if (PurchaseFailed != null)
            {
                PurchaseFailed(error);
            }
        }

        public event System.Action RestorePurchasesFinished;
        protected virtual void OnRestorePurchasesFinished()
        {
            if (RestorePurchasesFinished != null)
            {
                RestorePurchasesFinished();
            }
        }

        public event System.Action<string> RestorePurchasesFailed;
        protected virtual void OnRestorePurchasesFailed(string error)
        {
            if (RestorePurchasesFailed != null)
            {
                RestorePurchasesFailed(error);
            }
        }
 
        public virtual void FetchPromotedProductVisibility(string productId)
        {
        }

        public virtual void UpdatePromotedProductVisibility(PromotedProductVisibility productVisibility)
        {
        }
        
        public virtual void FetchPromotedProductOrder()  
        {
        }

        public virtual void UpdatePromotedProductOrder(List<string> productIdList)  
        {
        }

        public virtual void ContinueAppStorePurchase()
        {
        }

        public virtual bool CanContinueAppStorePurchase() 
        {
            return false;
        }

        public virtual bool SupportsAppStorePromotion()
        {
            return false;
        }

        /// <summary>
        /// Starts false in the constructor; derived managers set it while a restore query is
        /// outstanding.
        /// </summary>
        protected bool m_restoringPurchases;
    }
}
