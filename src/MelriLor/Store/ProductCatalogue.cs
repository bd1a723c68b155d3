/*
 * Keeps the store's product list, filling it first from locally stored key-value data and then
 * replacing it with a downloaded definition. Start subscribes to pause and network events, loads
 * the cached products and asks for an update when online. UpdateCatalogue starts the downloader's
 * coroutine, and Load applies a catalogue dictionary: it disables all products, enables or creates
 * the ones it describes, and raises CatalogueUpdated or CatalogueUpdateFailed. Two flags gate
 * downloads: m_updatingCatalogue is set when a download starts and cleared by Load, and m_loaded
 * blocks further downloads after a successful Load unless the update is forced.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MelriLor.Core;
using MelriLor.Core.Storage;
using UnityEngine;
using UnityEngine.Analytics;

namespace MelriLor.Store
{
	///////////////////////////////////////////////////////////////////////////
	// ProductCataloge

	public class ProductCatalogue : ScriptableObject
	{
		/// <summary>
		/// Storage key for the VerifyPurchases flag: Load writes it when the flag changes,
		/// LoadCatalogueFromProfile reads it, and RestoreDefaults removes it.
		/// </summary>
		private static string VerifyPurchaseKey = "st:vp";

		/// <summary>
		/// Load rejects any definition whose "version" entry differs from this value, and Export
		/// writes it out.
		/// </summary>
		public static int Version = 7;
		public enum CatalogueState
		{
			Defaults,
			Cached,
			OutOfDate,
			Latest,
		}
		/// <summary>
		/// Set to Defaults by OnDisable or RestoreDefaults, to Cached after
		/// LoadCatalogueFromProfile and to Latest after a successful Load; OnNetworkStateChanged
		/// stops requesting updates once it is Latest.
		/// </summary>
		public CatalogueState State = CatalogueState.Defaults;
		public List<StoreProduct> Products = new List<StoreProduct>();
		public bool VerifyPurchases = true;

		public event Action CatalogueUpdated;
		public event Action CatalogueUpdateFailed;

		private IProductCatalogueDownloader m_downloader;
		public IProductCatalogueDownloader Downloader
		{
			get
			{
				return m_downloader;
			}
			// Assigning a non-null downloader starts its Download coroutine at once on the
			// StoreManager singleton; assigning null only clears the field.
			set
			{
				m_downloader = value;
				if (m_downloader!=null)
				{
					Singleton<StoreManager>.Instance.StartCoroutine(m_downloader.Download());
				}
			}
		}

		bool m_updatingCatalogue;
		bool m_loaded = false;

		/// <summary>
		/// Resetting State here means a re-enabled asset no longer reports Cached or Latest until
		/// it loads again.
		/// </summary>
		private void OnDisable()
		{
			State = CatalogueState.Defaults;
		}
		private void OnEnable()
		{
		}
		public void Start()
		{
			MelriLor.Core.Application.ApplicationPaused += OnApplicationPaused;
			NetworkState.NetworkStateChanged += OnNetworkStateChanged;

			// load cache
			LoadCatalogueFromProfile();
			for (int i = 0; i < Products.Count; i++)
			{
				Products[i].Initialise();
			}
			Log.Debug("ProductCatalogue: Loaded");

			if (NetworkState.CurrentState == NetworkState.Status.Online)
			{
				UpdateCatalogue(false);
			}

			// When no download was started, for example when offline or with no downloader, the
			// failure event fires right away so listeners are not left waiting.
			if (!m_updatingCatalogue && CatalogueUpdateFailed != null)
			{
				CatalogueUpdateFailed();
			}
		}

		/// <summary>
		/// A download starts only when none is running, no Load has succeeded since the last forced
		/// update, and a downloader exists. forceUpdate clears m_loaded so that a fresh download
		/// can follow a successful Load, and m_updatingCatalogue stays set until Load runs.
		/// </summary>
		public void UpdateCatalogue(bool forceUpdate = false)
		{
			if (forceUpdate)
			{
				m_loaded = false;
			}
			if (!m_updatingCatalogue && !m_loaded && Downloader!=null)
			{
				Singleton<StoreManager>.Instance.StartCoroutine(Downloader.Download());
				m_updatingCatalogue = true;
			}
		}

		/// <summary>
		/// On resume this asks for an update; the m_loaded guard in UpdateCatalogue makes it do
		/// nothing after a successful Load.
		/// </summary>
		private void OnApplicationPaused(bool paused)
		{
			if (!paused)
			{
				UpdateCatalogue(false);
			}
		}

		private void OnNetworkStateChanged(NetworkState.Status status)
		{
			if (State != CatalogueState.Latest && status == NetworkState.Status.Online)
			{
				UpdateCatalogue(false);
			}
		}

		#region Public
		/// <summary>
		/// Linear search that skips null entries and returns the first product with a matching
		/// identifier, or null when none matches.
		/// </summary>
		public StoreProduct this[string productIdentifier]
		{
			get
			{
				for (int i = 0; i < Products.Count; i++)
				{
					var product = Products[i];
					if (product != null && product.Identifier == productIdentifier)
					{
						return product;
					}
				}
				return null;
			}
			private set { }
		}

		/// <summary>
		/// Reads the list directly, so an out-of-range index throws ArgumentOutOfRangeException.
		/// </summary>
		public StoreProduct this[int index]
		{
			get
			{
				return Products[index];
			}
			private set { }
		}

		/// <summary>
		/// Compares against each Purchasing entry's ProductIdentifier, which returns its GooglePlay
		/// field, and returns the Name of the first match, or null when nothing matches.
		/// </summary>
		public string GetBundleNameFromPurchaseProductIdentifier(string productIdentifier)
		{
			for (int i = 0; i < Products.Count; i++)
			{
				var product = Products[i];
				for (int j = 0; j < product.ProductPurchasing.Count; j++)
				{
					var purchase = product.ProductPurchasing[j];
					if (purchase.ProductIdentifier == productIdentifier)
					{
						return purchase.Name;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Same search as GetBundleNameFromPurchaseProductIdentifier, but returns the product that
		/// owns the matching Purchasing entry.
		/// </summary>
		public StoreProduct GetProductFromPurchaseProductIdentifier(string productIdentifier)
		{
			for (int i = 0; i < Products.Count; i++)
			{
				var product = Products[i];
				for (int j = 0; j < product.ProductPurchasing.Count; j++)
				{
					var purchase = product.ProductPurchasing[j];
					if (purchase.ProductIdentifier == productIdentifier)
					{
						return product;
					}
				}
			}
			return null;
		}

		public bool ContainsProduct(string identifier)
		{
			for (int i = 0; i < Products.Count; i++)
			{
				var product = Products[i];
				if (product != null && product.Identifier == identifier)
				{
					return true;
				}
			}
			return false;
		}

		public bool TryGetProduct(string identifier, out StoreProduct product)
		{
			for (int i = 0; i < Products.Count; i++)
			{
				product = Products[i];
				if (product != null && product.Identifier == identifier)
				{
					return true;
				}
			}
			product = null;
			return false;
		}

		/// <summary>
		/// Builds a new flat list on every read from the Purchasing entries of all non-null
		/// products, keeping duplicates and product order.
		/// </summary>
		public List<Purchasing> StoreIdentifiers
		{
			get
			{
				List<Purchasing> result = new List<Purchasing>();
				for (int i = 0; i < Products.Count; i++)
				{
					var product = Products[i];
					if (product != null)
					{
						result.AddRange(product.ProductPurchasing);
					}
				}
				return result;
			}
		}

		/// <summary>
		/// Example: with "st:pl" present and thorough false, only the keys it lists are removed;
		/// with "st:pl" missing or thorough true, every key starting with "st:p:" is removed too.
		/// The in-memory Products list is left unchanged.
		/// </summary>
		public void RestoreDefaults(bool thorough = false)
		{
			// clear cache data
			ListValue cachedProductIds;
			var cacheReadied = KeyValueStorage.TryGetKeyValue("st:pl", out cachedProductIds);
			if (cacheReadied)
			{
				for (int i = 0; i < cachedProductIds.Count; i++)
				{
					var key = (string)cachedProductIds[i];
					if (key != null)
					{
						KeyValueStorage.Remove(key);
					}
				}
			}
			// totally nuke the cache (this nukes stuff the product catalog didnt create like the pricing information)
			if (!cacheReadied || thorough)
			{
				var keys = KeyValueStorage.GetKeySpace().Keys;
				foreach (var key in keys)
				{
					if (key.StartsWith("st:p:"))
					{
						KeyValueStorage.Remove(key);
					}
				}
			}
			KeyValueStorage.Remove("st:pl");
			KeyValueStorage.Remove(VerifyPurchaseKey);
			State = CatalogueState.Defaults;
		}

		/// <summary>
		/// Produces the dictionary shape that Load reads: "verifyPurchases", "products" (each
		/// product's Save output in list order) and "version".
		/// </summary>
		public Dictionary<string, object> Export()
		{
			var catalogueDefinition = new Dictionary<string, object>();
			var productDefinition = new List<object>();
			for (int i = 0; i < Products.Count; i++)
			{
				var product = Products[i];
				var productDict = product.Save();
				productDefinition.Add(productDict);
			}
			catalogueDefinition["verifyPurchases"] = VerifyPurchases;
			catalogueDefinition["products"] = productDefinition;
			catalogueDefinition["version"] = Version;

			return catalogueDefinition;
		}

		public bool Load(IDictionary<string, object> catalogueDefinition)
		{
			// Cleared first so that even a failed load lets UpdateCatalogue start another
			// download.
			m_updatingCatalogue = false;
			if (catalogueDefinition == null)
			{
				Log.Debug("ProductCatalogue: load failed, no catalgue definition");
				if (CatalogueUpdateFailed != null)
				{
					CatalogueUpdateFailed();
				}
				return false;
			}

			object versionObj;
			// A missing "version" entry skips the check. A present one is unboxed as long, so it
			// must be stored as a long; a value of 6 against Version 7, for example, rejects the
			// whole definition.
			if (catalogueDefinition.TryGetValue("version", out versionObj))
			{
				if ((long)versionObj != Version)
				{
					Log.Debug("ProductCatalogue: load failed, version mismatch - catalogue ignored");
					if (CatalogueUpdateFailed != null)
					{
						CatalogueUpdateFailed();
					}
					return false;
				}
			}

			//mark all products as disabled until we get official word that they should be enabled
			for (int i = 0; i < Products.Count; i++)
			{
				// Products not named in the definition stay disabled, and any failure after this
				// loop leaves every product disabled.
				Products[i].Enabled = false;
			}

			if (catalogueDefinition.ContainsKey("verifyPurchases"))
			{
				var verify = (bool)catalogueDefinition["verifyPurchases"];
				// The flag is written to storage only when its value changes.
				if (VerifyPurchases != verify)
				{
					VerifyPurchases = verify;
					KeyValueStorage.SetValue(VerifyPurchaseKey, VerifyPurchases);
				}
			}

			if (!catalogueDefinition.ContainsKey("products"))
			{
				Log.Debug("ProductCatalogue: cant find products");
				if (CatalogueUpdateFailed != null)
				{
					CatalogueUpdateFailed();
				}
				return false;
			}

			// The "products" entry must be a List<object>; any other type fails the whole load.
			var productDefinitions = catalogueDefinition["products"] as List<object>;
			if ((productDefinitions == null))
			{
				Log.Debug("ProductCatalogue: load failed, productDefinitions is not returning the correct object");
				if (CatalogueUpdateFailed != null)
				{
					CatalogueUpdateFailed();
				}
				return false;
			}

			for (int i = 0; i < productDefinitions.Count; i++)
			{
				// Entries that are not string-keyed dictionaries, or that lack an "identifier",
				// are skipped without failing the load.
				var identifierDict = productDefinitions[i] as Dictionary<string, object>;
				if (identifierDict == null)
				{
					continue;
				}
				object identifierObject;
				if (!identifierDict.TryGetValue("identifier", out identifierObject))
				{
					continue;
				}
				string identifier = identifierObject as string;

				object classObject = null;
				// The optional "class" entry names the StoreProduct subclass to instantiate;
				// without it the base class is used.
				string className = "StoreProduct";
				if (identifierDict.TryGetValue("class", out classObject))
				{
					className = classObject as string;
				}

				StoreProduct product = null;
				TryGetProduct(identifier, out product);
				if (product == null)
				{
					// The instance is created from the class name; a name that does not yield a
					// StoreProduct causes the entry to be skipped.
					product = ScriptableObject.CreateInstance(className) as StoreProduct;
					if (product == null)
					{
						continue;
					}
					product.Construct(identifier);
					Products.Add(product);
				}
				else if (product.GetType().Name != className)
				{
					// When the existing product's type differs from the named class, a new
					// instance replaces it; the replacement is appended to the end of the list, so
					// product order can change.
					StoreProduct newProduct = ScriptableObject.CreateInstance(className) as StoreProduct;
					if (newProduct == null)
					{
						continue;
					}
					newProduct.Construct(identifier);
					Products.Add(newProduct);
					Products.Remove(product);
					product = newProduct;
				}

				// A product whose own Load fails is removed from the list rather than left
				// disabled.
				if (product.Load(identifierDict))
				{
					product.Enabled = true;
				}
				else
				{
					Products.Remove(product);
				}
			}
			// Persists pending KeyValueStorage writes, such as a changed verify flag, once all
			// entries are processed.
			KeyValueStorage.Flush();
			State = CatalogueState.Latest;

			Log.Debug("ProductCatalogue: Updated");
			// Setting m_loaded stops UpdateCatalogue from downloading again until an update is
			// forced.
			m_loaded = true;
			if(CatalogueUpdated!=null)
			{
				CatalogueUpdated();
			}
			return true;
		}
        #endregion
        #region Private

        /// <summary>
        /// Prefers the key list stored under "st:pl"; without it, scans every stored key starting
        /// with "st:p:". VerifyPurchases keeps its current value when no stored flag exists.
        /// </summary>
        private void LoadCatalogueFromProfile()
		{
			ListValue cachedProductIds;
			if (KeyValueStorage.TryGetKeyValue("st:pl", out cachedProductIds))
			{
				for (int i = 0; i < cachedProductIds.Count; i++)
				{
					var key = (string)cachedProductIds[i];
					if (key != null)
					{
						LoadProductFromProfile(key);
					}
				}
			}
			else
			{
				var keys = KeyValueStorage.GetKeySpace().Keys;
				foreach (var key in keys)
				{
					if (key.StartsWith("st:p:"))
					{
						LoadProductFromProfile(key);
					}
				}
			}

			VerifyPurchases = (bool)KeyValueStorage.GetValue(VerifyPurchaseKey, VerifyPurchases);
			State = CatalogueState.Cached;
		}

		/// <summary>
		/// Only the identifier is taken from the cached dictionary. An existing product with that
		/// identifier is reused; otherwise a base StoreProduct is created and added, and Construct
		/// runs in both cases. Keys with no dictionary or no identifier are ignored.
		/// </summary>
		private void LoadProductFromProfile(string key)
		{
			DictionaryValue cachedProduct;
			if (KeyValueStorage.TryGetKeyValue(key, out cachedProduct))
			{
				Value productIdentifier;
				if (!cachedProduct.TryGetValue(StoreProduct.IdentifierKey, out productIdentifier))
				{
					return;
				}
				string identifier = productIdentifier.ToString();
				var product = this[identifier];
				if (product == null)
				{
					string className = "StoreProduct";
					product = ScriptableObject.CreateInstance(className) as StoreProduct;
					Products.Add(product);
				}
				product.Construct(identifier);
			}
		}
		#endregion
	}
}
