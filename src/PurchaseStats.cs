/*
 * Keeps a lifetime record of in-app purchases. Each entry groups the purchases of one product,
 * purchasing option and price, with one timestamp per purchase, and the average price per purchase
 * is recomputed after loading and after every purchase. Initialise subscribes to
 * PurchaseManager.TransactionCompleted and Shutdown unsubscribes. Initialise must run before
 * LoadProfile because the legacy migration reads the store catalogue. Entries are saved as JSON
 * strings under PROFILE_KEY, and the older name-keyed dictionary is migrated only when the current
 * key is absent.
 */
using System.Collections.Generic;
using UnityEngine;
using MelriLor.Core;
using MelriLor.Core.Storage;
using MelriLor.Store;
using Clicker.Core;
	
public class PurchaseStats : IInitialised, IProfileDelegate
{
	/// <summary>
	/// JsonUtility serialises the public fields of this class. PurchaseCount is not stored; it is
	/// derived from the number of timestamps.
	/// </summary>
	public class PurchaseInfo
    {   	
    	public string Identifier;
    	public string PurchasingName;
    	
    	public double PurchaseCost;
    	public int PurchaseCount { get { return PurchasedTimeStamps.Count; } }
    	public List<double> PurchasedTimeStamps;
    }
    
    /// <summary>
    /// Legacy key holding a dictionary keyed by product name, read only during migration in
    /// LoadProfile.
    /// </summary>
    public const string PROFILE_KEY_OLD = "LifetimeStats.PurchaseStats";
	public const string PROFILE_KEY = "LifetimeStats.ps";
	private StoreManager m_storeManager;	

	private double m_averageSpendings;

	public double AverageSpendings { get { return m_averageSpendings; } }
	
    private List<PurchaseInfo> m_purchaseStats = new List<PurchaseInfo>();
    public List<PurchaseInfo> Purchases { get { return m_purchaseStats; } }
    
    public void Initialise()
    {
    	m_storeManager = Singleton<StoreManager>.Instance;
    	PurchaseManager.TransactionCompleted += OnPurchaseMade;
    }

    public void Shutdown()
    {
    	PurchaseManager.TransactionCompleted -= OnPurchaseMade;
    }

    /// <summary>
    /// Computes a weighted mean, the sum of cost times count divided by the total count. For
    /// example, entries of 2.0 bought three times and 5.0 bought once give 11 / 4 = 2.75. Max(1, …)
    /// keeps entries with no timestamps from causing a division by zero.
    /// </summary>
    public void RefreshAverageSpendings()
    {
    	double sum = 0.0;

    	if (m_purchaseStats.Count == 0)
    	{
    		m_averageSpendings = sum;
    		return;
    	}
    	
    	int itemCount = 0;
    	for (int i = 0; i < m_purchaseStats.Count; i++) 
    	{
    		PurchaseInfo info = m_purchaseStats[i];
    		sum += info.PurchaseCost * info.PurchaseCount;
    		itemCount += info.PurchaseCount;
    	}
    	
    	m_averageSpendings = sum / Mathf.Max(1, itemCount);
    }

	public string Id { get { return this.GetType().Name; } }

	public void SaveProfile()
	{
		// The whole stored list is rewritten on each save: it is cleared, then every entry is
		// added as JSON in one bulk operation that FinishBulk completes.
		var saved = KeyValueStorage.GrabList(PROFILE_KEY);
		saved.BulkClear();
		
		for (int i = 0; i < m_purchaseStats.Count; i++) 
		{
			saved.BulkAdd(JsonUtility.ToJson(m_purchaseStats[i]));
		}
		 
		saved.FinishBulk();
	}

	public void LoadProfile()
	{
		m_purchaseStats.Clear();

		ListValue list;

		// The current format wins, so once data exists under PROFILE_KEY the legacy dictionary is
		// ignored.
		bool hasCurrentFormat = KeyValueStorage.TryGetKeyValue(PROFILE_KEY, out list);
		if (hasCurrentFormat)
		{
			for (int i = 0; i < list.Count; i++)
			{
				m_purchaseStats.Add(JsonUtility.FromJson<PurchaseInfo>(list[i]));
			}
		}

		DictionaryValue values;

		if (!hasCurrentFormat && KeyValueStorage.TryGetKeyValue(PROFILE_KEY_OLD, out values))
		{
			foreach (var kvp in values)
			{
				string savedName = kvp.Key;
				int savedAmount = kvp.Value;
  				// Find matching product
            	for (int i = 0; i < m_storeManager.Catalogue.Products.Count; i++)
            	{
            		var product = m_storeManager.Catalogue.Products[i];
            		if (product.name == savedName)
            		{
            			bool found = false;
            			for (int j = 0; j < m_purchaseStats.Count; j++) 
            			{
            				var purchaseInfo = m_purchaseStats[j];

            				// A matching existing entry gets one extra timestamp set to the Unix
            				// epoch, while a new entry from CreatePurchaseInfo starts with the
            				// current time.
            				if (Compare(purchaseInfo, product, product.DefaultPurchaseInformation))
            				{
            					purchaseInfo.PurchasedTimeStamps.Add(DKCTime.ToTimestamp(DKCTime.UnixEpoch));
            					found = true;
            					break;
            				}
            			}
            			if (!found)
            			{
            				var info = CreatePurchaseInfo(product, product.DefaultPurchaseInformation, useDatabaseValues:true);
                			m_purchaseStats.Add(info);
            			}

            			// All done
            			break;
            		}
            	}
			}
		}

		RefreshAverageSpendings();
	}

	public void PostLoadProfile()
	{
	}

	/// <summary>
	/// Every existing entry that matches the product, option name and price gets the current
	/// timestamp. If none match, a new entry is created, so a save is queued in either case.
	/// </summary>
	private void OnPurchaseMade(StoreProduct product, Purchasing purchasing)
	{
		bool dirty = false;
		for (int i = 0; i < m_purchaseStats.Count; i++) 
		{
			var purchaseInfo = m_purchaseStats[i];

			if (Compare(purchaseInfo, product, purchasing))
			{
				purchaseInfo.PurchasedTimeStamps.Add(DKCTime.UtcNowTimestamp);
				dirty = true;
			}
		}

		if (!dirty)
		{
			PurchaseInfo info = CreatePurchaseInfo(product, purchasing);
			m_purchaseStats.Add(info);
			dirty = true;
		}

		if (dirty)
		{
			SingletonInstance<Profile>.Instance.QueueSave(this);
		}

		RefreshAverageSpendings();
	}

	private PurchaseInfo CreatePurchaseInfo(StoreProduct product, Purchasing purchasing, bool useDatabaseValues = false)
	{
		var result = new PurchaseInfo()
		{
			Identifier = product.Identifier,
			PurchasingName = purchasing.Name,
			PurchasedTimeStamps = new List<double>() { DKCTime.UtcNowTimestamp },
			PurchaseCost = GetPrice(product, purchasing)
		};

		return result;
	}

	/// <summary>
	/// A null purchasing falls back to the product's default. Missing pricing logs an error and
	/// yields 0.
	/// </summary>
	public static double GetPrice(StoreProduct product, Purchasing purchasing)
	{
		purchasing = purchasing ?? product.DefaultPurchaseInformation;

		bool pricingExists = purchasing != null && purchasing.Pricing != null;
		if (pricingExists)
        {    
			return (double)purchasing.Pricing.GetPrice();
        }
		else
		{
			string purchasingName = purchasing == null ? "null" : purchasing.Name;			
			DKCLog.Error("Could not find IAPStoreDefinition for StoreProduct {0}.{1}", product.Identifier, purchasingName);
		}

		return 0.0;
	}

	private static bool Compare(PurchaseInfo info, StoreProduct product, Purchasing purchasing)
	{
		double expectedPrice = GetPrice(product, purchasing);
		// The price is compared by exact double equality, so a price change for the same product
		// and option starts a separate entry.
		return info.Identifier == product.Identifier && info.PurchasingName == purchasing.Name && expectedPrice == info.PurchaseCost;
	}
}
