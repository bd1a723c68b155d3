/*
 * Connects the store base class to Google Play billing through a Java object created over the
 * Unity Android bridge. The constructor creates that object and a persistent callback GameObject,
 * and subscribes to AndroidStoreInterface's static events. Init then starts the Java store and
 * attaches the AndroidStoreInterface component that raises those events. Billing-support events
 * decide readiness, product-info results fill in catalogue pricing and trigger one automatic
 * restore, and purchase results become transactions. Those transactions are optionally verified,
 * then finished by consuming consumables or by finishing the rest directly.
 */
using System.Collections;
using System.Collections.Generic;
using MelriLor.Core;
using MelriLor.Iap;
using UnityEngine;

namespace MelriLor.Store.IAP
{
    public class IAPManager_AndroidNative : IAPManager
    {
        /// <summary>
        /// This field is static, so it marks that some instance has already done the one-time setup
        /// in the constructor.
        /// </summary>
        static GameObject s_storeInterfaceGameObject;

        private AndroidJavaObject m_storeObject;

        // for app verification
        private string storeKey;

        /// <summary>
        /// The same name is given to the callback GameObject and passed to the Java Init call.
        /// </summary>
        private const string AndroidStoreMessageObjectName = "AndroidStoreMessageObject";

        private bool m_iapBillingSupported;
        private bool m_subsBillingSupported;

        /// <summary>
        /// Allows one automatic restore after product information first arrives. RestorePurchases
        /// clears it, and nothing in this class sets it back.
        /// </summary>
        private bool m_shouldRestorePurchases = true;

        public IAPManager_AndroidNative(ProductCatalogue products, string androidStoreKey) : base(products)
        {
            // Only the first instance performs setup. Later instances return here with no Java
            // object, store key or event subscriptions of their own.
            if (s_storeInterfaceGameObject != null)
            {
                return;
            }
            // init the game object for the callbacks
            storeKey = androidStoreKey;
            m_storeObject = new AndroidJavaObject("com.melrilor.AndroidStore");

            s_storeInterfaceGameObject = new GameObject(AndroidStoreMessageObjectName);
            GameObject.DontDestroyOnLoad(s_storeInterfaceGameObject);

            AndroidStoreInterface.iapSupportedEvent += OnBillingSupported;
            AndroidStoreInterface.iapNotSupportedEvent += OnBillingNotSupported;
            AndroidStoreInterface.subsSupportedEvent += OnSubsBillingSupported;
            AndroidStoreInterface.subsNotSupportedEvent += OnSubsBillingNotSupported;

            AndroidStoreInterface.purchaseIapSuccess += OnPurchaseSucceeded;
            AndroidStoreInterface.purchaseIapFailed += OnPurchaseFailed;

            AndroidStoreInterface.consumeSuccess += OnConsumePurchaseSucceeded;
            AndroidStoreInterface.consumeFailed += OnConsumePurchaseFailed;

            AndroidStoreInterface.queryIapSuccess += OnProductInfoReceived;
            AndroidStoreInterface.queryIapFail += OnProductInfoRequestFailed;

            AndroidStoreInterface.queryPurchaseSuccess += OnIapPurchaseInfoReceived;
            AndroidStoreInterface.queryPurchaseFailed += OnIapPurchaseInfoFailed;
        }

        public override bool StoreReady
        {
            get 
            {
                // The store is ready as soon as either in-app or subscription billing reports
                // support. Both flags start false, so the store is not ready until those callbacks
                // arrive.
                return m_iapBillingSupported || m_subsBillingSupported;
            }
        }

        public override StoreType Store { get { return StoreType.GooglePlay; } }

        #region Override Methods

        public override void Init()
        {
            bool autoFinalizePurchase = false;

            autoFinalizePurchase = false;

            // Depends on the constructor having created m_storeObject, which only the first
            // instance does.
            m_storeObject.Call("Init", autoFinalizePurchase, AndroidStoreMessageObjectName);

            var androidoHelper = s_storeInterfaceGameObject.AddComponent<AndroidStoreInterface>();

            androidoHelper.SetStoreObject(m_storeObject);
        }

        public override void RequestInfoForProducts()
        {
            if (StoreReady)
            {
                List<string> inAppProductIds = new List<string>();
                List<string> subscriptionProductIds = new List<string>();

                foreach (var product in Catalogue.Products)
                {
                    // Identifiers are split by the product's Subscription flag because the Java
                    // call takes in-app and subscription identifiers as separate arrays.
                    if (product.Subscription)
                    {
                        subscriptionProductIds.AddRange(product.ProductPurchasing.ConvertAll(x => x.ProductIdentifier));
                    }
                    else
                    {
                        inAppProductIds.AddRange(product.ProductPurchasing.ConvertAll(x => x.ProductIdentifier));
                    }
                }
                // remove any empties to stop query errors
                inAppProductIds.RemoveAll(string.IsNullOrEmpty);
                subscriptionProductIds.RemoveAll(string.IsNullOrEmpty);
                
                // Results come back through queryIapSuccess or queryIapFail, which are handled by
                // OnProductInfoReceived and OnProductInfoRequestFailed.
                m_storeObject.Call("RequestProductInfo", inAppProductIds.ToArray(), subscriptionProductIds.ToArray());
            }
            else
            {
                OnProductInformationRequestFailed("Store is currently unavailable.");
            }
        }

        public override bool PurchaseProduct(StoreProduct product, Purchasing purchasing)
        {
            // The product's own kind of billing must be supported: a subscription needs
            // subscription billing even when in-app billing is supported.
            if ((m_iapBillingSupported && !product.Subscription) || (m_subsBillingSupported && product.Subscription))
            {
                if (purchasing == null)
                {
                    m_storeObject.Call("Purchase", product.PurchaseInformation.ProductIdentifier, product.Subscription);
                }
                else
                {
                    m_storeObject.Call("Purchase", purchasing.ProductIdentifier, product.Subscription);
                }
            }
            else
            {
                OnPurchaseFailed("Store is currently unavailable.");
            }
            // The return value reports overall readiness, not whether this purchase was sent. A
            // subscription with only in-app billing supported raises PurchaseFailed yet returns
            // true.
            return StoreReady;
        }

        public override void RestorePurchases()
        {
            if (StoreReady)
            {
                // Clearing m_shouldRestorePurchases here means an explicit restore also cancels
                // the automatic one that follows product info.
                m_restoringPurchases = true;
                m_shouldRestorePurchases = false;
                // Owned purchases return through queryPurchaseSuccess to
                // OnIapPurchaseInfoReceived, or through queryPurchaseFailed to
                // OnIapPurchaseInfoFailed.
                m_storeObject.Call("QueryPurchases");
            }
            else
            {
                OnRestorePurchasesFailed("Store is currently unavailable.");
            }
        }

        public override void FinishTransaction(Transaction transaction)
        {
            AndroidTransaction t = transaction as AndroidTransaction;
            if (t != null)
            {
                // A consumable is finished only after the Java Consume call succeeds, through
                // OnConsumePurchaseSucceeded. A non-consumable raises PurchaseFinished at once.
                if (t.Product.Consumable)
                {
                    // A consumable whose PurchaseInformation is null is neither consumed nor
                    // finished.
                    if (t.Product.PurchaseInformation != null)
                    {
                        m_storeObject.Call("Consume", t.PurchaseToken, transaction.ProductIdentifier, transaction.TransactionId);
                    }
                }
                else
                {
                    OnPurchaseFinished(transaction);
                }
            }
            else
            {
                // Transaction has no inventory ID, as it's a server-side transaction, finish it directly
                OnPurchaseFinished(transaction);
            }
        }

        #endregion

        void OnBillingSupported()
        {
            m_iapBillingSupported = true;
        }

        void OnBillingNotSupported()
        {
            m_iapBillingSupported = false;
        }

        void OnSubsBillingSupported()
        {
            m_subsBillingSupported = true;
        }

        void OnSubsBillingNotSupported()
        {
            m_subsBillingSupported = false;
        }



        /// <summary>
        /// Skus that match no catalogue identifier are ignored, and every matching Purchasing
        /// receives the same sku object as its Pricing.
        /// </summary>
        private void OnProductInfoReceived(IList<AndroidSkuInfo> skus)
        {
            // need to add the pricing for each sku info
            foreach (AndroidSkuInfo info in skus)
            {
                // can have multiple products with the same store identifer
                List<Purchasing> products = Catalogue.StoreIdentifiers.FindAll(s => s.ProductIdentifier == info.ProductId);

                foreach (Purchasing p in products)
                {
                    p.Pricing = info;
                }
            }
            
            // This is raised before the automatic restore is requested, so listeners get pricing
            // before any restored purchase events.
            OnProductInformationRequestSucceeded();
			
            // Automatically trigger a restore on login - note this is platform-specific behaviour and iOS
            // will never trigger this behaviour or require it. Does not prompt the user for login either
            // As we're already logged in to the Play Store by this point, so should not surprise the user.
            // This is required by the Play Store as games built for todays Android device SDKs will
            // never recieve any prior purchasess on devices without executing this code.
            if (m_shouldRestorePurchases)
            {
                RestorePurchases();
            }
        }

        /// <summary>
        /// Purchases whose product is not in the catalogue are skipped without any event. The rest
        /// go through the same verification path as a new purchase, so restored items raise
        /// PurchaseSucceeded too.
        /// </summary>
        private void OnIapPurchaseInfoReceived(IList<AndroidPurchase> purchases)
        {
            foreach(var purchase in purchases)
            {
                // if we have a valid product, trigger the restore callback
                StoreProduct product = Catalogue.GetProductFromPurchaseProductIdentifier(purchase.ProductId);
                if (product != null)
                {
                    OnPurchaseSucceeded(purchase);
                }
            }

            // The finished event is raised after every matching purchase has been handed on, even
            // when the list is empty.
            m_restoringPurchases = false;
            OnRestorePurchasesFinished();
        }

        void OnProductInfoRequestFailed(string error)
        {
            OnProductInformationRequestFailed(error);
        }
        

        /// <summary>
        /// The transaction is built first so that every outcome, including unknown or unverified
        /// purchases, can hand it to FinishTransaction.
        /// </summary>
        private void OnPurchaseSucceeded(AndroidPurchase purchase)
        {
            Transaction transaction = TransactionForAndroidPurchase(purchase);

            if (transaction.Product != null)
            {
                if (Catalogue.VerifyPurchases)
                {
                    // Verification runs in Java on the raw purchase JSON, its signature and the
                    // key given to the constructor.
                    bool verified = m_storeObject.Call<bool>("Verify", purchase.Json, purchase.Signature, storeKey);
                    if (verified)
                    {
                        // This call passes a Transaction, so it raises the base PurchaseSucceeded
                        // event rather than recursing into this overload.
                        OnPurchaseSucceeded(transaction);
                    }
                    else
                    {
                        OnPurchaseFailed("Purchase failed to verify");
                        // Finishing after a failed verification still consumes a consumable whose
                        // PurchaseInformation is set.
                        FinishTransaction(transaction);
                    }
                }
                else
                {
                    OnPurchaseSucceeded(transaction);
                }
            }
            else
            {
                Log.Error("IAPManager: Purchase succeeded but product " + purchase.ProductId + " not found in dictionary!");

                OnPurchaseFailed("Purchase succeeded but product " + purchase.ProductId + " not found in dictionary!");
                // Finish the transaction if the product doesn't exist as this allows us to consume the purchase in order to make it available again
                FinishTransaction(transaction);
            }
        }

        private void OnConsumePurchaseSucceeded(Transaction transaction)
        {
            OnPurchaseFinished(transaction);
        }

        /// <summary>
        /// This only logs, so a failed consume never raises PurchaseFinished for that transaction.
        /// </summary>
        void OnConsumePurchaseFailed(string error)
        {
            Log.Error("IAPManager: Consume purchase Failed! error: " + error);
        }

        private void OnPurchaseAwaitingVerification(string purchaseData, string signature)
        {
            Log.Debug("MelriLor Store: Purchase awaiting verification for purchase " + purchaseData);
        }


        /// <summary>
        /// A failed owned-purchase query is reported as a failed restore, and m_restoringPurchases
        /// stays set.
        /// </summary>
        void OnIapPurchaseInfoFailed(string message)
        {
            OnRestorePurchasesFailed(message);
        }

        /// <summary>
        /// The purchase JSON serves as both the purchase data and the receipt, and the order id
        /// becomes the transaction id. Product and bundle name come from catalogue lookups, and
        /// Product is null when the id is not found.
        /// </summary>
        private Transaction TransactionForAndroidPurchase(AndroidPurchase purchase)
        {
            Transaction transaction =
                new AndroidTransaction.AndroidBuilder().
                    SetSignature(purchase.Signature).
                    SetPurchaseData(purchase.Json).
                    SetPurchaseToken(purchase.PurchaseToken).
                    SetProduct(Catalogue.GetProductFromPurchaseProductIdentifier(purchase.ProductId)).
                    SetTransactionId(purchase.OrderId).
                    SetReceipt(purchase.Json).
                    SetProductIdentifier(purchase.ProductId).
                    SetBundleName(Catalogue.GetBundleNameFromPurchaseProductIdentifier(purchase.ProductId)).
                    Build();
            return transaction;
        }
    }
}
