using System;
using MelriLor.Core;
using MelriLor.Store.IAP;
using UnityEngine;

namespace MelriLor.Store
{
	/// <summary>
	/// The store: keeps the product catalogue (the profile's copy first, then the backend's) and the
	/// platform's in-app purchase manager (Google Play's on Android, the stub in the editor), asks
	/// the store for the products' prices whenever the catalogue is updated or its update fails, passes purchases on and
	/// tells listeners how each one ends.
	/// </summary>
	public class StoreManager : MonoBehaviour, IInitialised
	{
		public static event Action<Transaction> PurchaseSucceeded;
		public static event Action<string> PurchaseFailed;
		public static event Action<Transaction> PurchaseFinished;

		/// <summary>
		/// The app's licence key from Google Play, against which purchases are verified.
		/// </summary>
		[SerializeField] private string m_androidStoreKey;

		private ProductCatalogue m_catalogue;
		private IAPManager m_iapManager;

		public ProductCatalogue Catalogue { get { return m_catalogue; } }

		void Awake()
		{
			m_catalogue = ScriptableObject.CreateInstance<ProductCatalogue>();
			if (Application.isEditor)
			{
				m_iapManager = new IAPManager_Stub(m_catalogue);
			}
			else
			{
				m_iapManager = new IAPManager_AndroidNative(m_catalogue, m_androidStoreKey);
			}
			m_iapManager.ProductInformationRequestSucceeded += OnProductInformationRequestSucceeded;
			m_iapManager.ProductInformationRequestFailed += OnProductInformationRequestFailed;
			m_iapManager.PurchaseSucceeded += OnPurchaseSucceeded;
			m_iapManager.PurchaseFailed += OnPurchaseFailed;
			m_iapManager.PurchaseFinished += OnPurchaseFinished;
			m_iapManager.RestorePurchasesFinished += OnRestorePurchasesFinished;
			m_iapManager.RestorePurchasesFailed += OnRestorePurchasesFailed;
			m_iapManager.Init();
		}

		/// <summary>
		/// Once the profile is loaded: the catalogue starts from its saved copy, then downloads.
		/// </summary>
		public void Initialise()
		{
			m_catalogue.CatalogueUpdated += m_iapManager.RequestInfoForProducts;
			m_catalogue.CatalogueUpdateFailed += m_iapManager.RequestInfoForProducts;
			m_catalogue.Start();
			m_catalogue.Downloader = new RemoteConfigCatalogueDownloader(m_catalogue, ManagerCollection.Get<RemoteConfigManager>());
		}

		/// <summary>
		/// A later start makes a new manager; this one stops telling anyone.
		/// </summary>
		void OnDestroy()
		{
			if (m_iapManager != null)
			{
				m_catalogue.CatalogueUpdated -= m_iapManager.RequestInfoForProducts;
				m_catalogue.CatalogueUpdateFailed -= m_iapManager.RequestInfoForProducts;
				m_iapManager.ProductInformationRequestSucceeded -= OnProductInformationRequestSucceeded;
				m_iapManager.ProductInformationRequestFailed -= OnProductInformationRequestFailed;
				m_iapManager.PurchaseSucceeded -= OnPurchaseSucceeded;
				m_iapManager.PurchaseFailed -= OnPurchaseFailed;
				m_iapManager.PurchaseFinished -= OnPurchaseFinished;
				m_iapManager.RestorePurchasesFinished -= OnRestorePurchasesFinished;
				m_iapManager.RestorePurchasesFailed -= OnRestorePurchasesFailed;
			}
		}

		/// <summary>
		/// Asks the store to sell the product (through purchasing, or its own when null); false when
		/// the store cannot take the purchase. The result comes later through the events.
		/// </summary>
		public bool PurchaseProduct(StoreProduct product, Purchasing purchasing)
		{
			Log.Debug("StoreManager: purchasing " + product.Identifier + " " + (purchasing != null ? purchasing.Name : null));
			return m_iapManager.PurchaseProduct(product, purchasing);
		}

		public void ContinueAppStorePurchase()
		{
			m_iapManager.ContinueAppStorePurchase();
		}

		/// <summary>
		/// The purchase has been granted: the store may consume or acknowledge it.
		/// </summary>
		public void FinishTransaction(Transaction transaction)
		{
			m_iapManager.FinishTransaction(transaction);
		}

		void OnProductInformationRequestSucceeded()
		{
			Log.Debug("StoreManager: prices received");
		}

		void OnProductInformationRequestFailed(string error)
		{
			Log.Warning("StoreManager: prices not received: " + error);
		}

		void OnPurchaseSucceeded(Transaction transaction)
		{
			Log.Debug("StoreManager: purchase succeeded " + transaction.ProductIdentifier);
			transaction.Product.CountPurchase();
			if (PurchaseSucceeded != null)
			{
				PurchaseSucceeded(transaction);
			}
		}

		void OnPurchaseFailed(string error)
		{
			Log.Warning("StoreManager: purchase failed: " + error);
			if (PurchaseFailed != null)
			{
				PurchaseFailed(error);
			}
		}

		void OnPurchaseFinished(Transaction transaction)
		{
			if (PurchaseFinished != null)
			{
				PurchaseFinished(transaction);
			}
		}

		void OnRestorePurchasesFinished()
		{
			Log.Debug("StoreManager: restore purchases finished");
		}

		void OnRestorePurchasesFailed(string error)
		{
			Log.Warning("StoreManager: restore purchases failed: " + error);
		}
	}
}
