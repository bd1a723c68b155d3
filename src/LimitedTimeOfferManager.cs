using System;
using System.Collections.Generic;
using MelriLor.Core;
using MelriLor.Core.Storage;
using MelriLor.Store;
using UnityEngine;

/// <summary>
/// Runs the limited-time offers: the server sends each one as a LimitedTimeOffer inbox message that
/// names an offer template (its event id) and a store product and ends when the message expires.
/// The offers are rebuilt whenever the inbox changes; the bundle each offer has reached is kept in
/// the profile by the message's GUID.
/// </summary>
public class LimitedTimeOfferManager : MonoBehaviour, IDataLoadable, IProfileDelegate, IInitialised
{
	private const string SavedBundlesKey = "lto:bundles";

	public event Action OnOffersUpdated;

	private LimitedTimeOfferDatabase m_database;
	private readonly List<LimitedTimeOffer> m_offers = new List<LimitedTimeOffer>();
	private readonly Dictionary<string, int> m_savedBundles = new Dictionary<string, int>();
	private InboxManager m_inboxManager;

	/// <summary>
	/// The offer templates of events and of offers outside events, together.
	/// </summary>
	public LimitedTimeOfferDatabase Database { get { return m_database; } }

	public Dictionary<string, string> ProductIDToEventID { get; private set; }
	public Dictionary<string, IInboxMessage> EventIDToInboxMessages { get; private set; }

	void Awake()
	{
		ProductIDToEventID = new Dictionary<string, string>();
		EventIDToInboxMessages = new Dictionary<string, IInboxMessage>();
	}

	public void LoadData(IDataLoader loader)
	{
		m_database = ScriptableObject.CreateInstance<LimitedTimeOfferDatabase>();
		LimitedTimeOfferDatabase events = loader.Load<LimitedTimeOfferDatabase>(LimitedTimeOfferDatabase.ResourcesDataFileForEvents);
		LimitedTimeOfferDatabase nonEvents = loader.Load<LimitedTimeOfferDatabase>(LimitedTimeOfferDatabase.ResourcesDataFileForNonEvents);
		if (events != null)
		{
			m_database.AddAllDefinitions(events);
		}
		if (nonEvents != null)
		{
			m_database.AddAllDefinitions(nonEvents);
		}
	}

	public void Initialise()
	{
		m_inboxManager = ManagerCollection.Get<InboxManager>();
		m_inboxManager.OnMessagesChanged += RefreshOffers;
		RefreshOffers();
	}

	/// <summary>
	/// Builds an offer from each LimitedTimeOffer message whose template exists and is for this
	/// release.
	/// </summary>
	public void RefreshOffers()
	{
		m_offers.Clear();
		ProductIDToEventID.Clear();
		EventIDToInboxMessages.Clear();

		foreach (IInboxMessage message in m_inboxManager.GetMessages(InboxMessageType.LimitedTimeOffer))
		{
			string eventID = message.Get(InboxManager.Fields.EventID, string.Empty);
			string productID = message.Get(InboxManager.Fields.ProductID, string.Empty);
			LimitedTimeOfferDefinition definition = m_database.GetDefinitionByStringId(eventID, true);
			if (definition == null)
			{
				continue;
			}
			LimitedTimeOffer offer = LimitedTimeOfferFactory.CreateOffer(definition, message.GUID, productID, message.ExpiryDate);
			if (offer == null)
			{
				continue;
			}
			int savedBundle;
			if (m_savedBundles.TryGetValue(offer.GUID, out savedBundle))
			{
				offer.BundleIndex = savedBundle;
			}
			m_offers.Add(offer);
			ProductIDToEventID[productID] = eventID;
			EventIDToInboxMessages[eventID] = message;
		}

		if (OnOffersUpdated != null)
		{
			OnOffersUpdated();
		}
	}

	/// <summary>
	/// The running offer of that product, or null.
	/// </summary>
	public LimitedTimeOffer GetOfferByProductID(string productID)
	{
		DateTime now = DKCTime.GetCurrentServerTime();
		foreach (LimitedTimeOffer offer in m_offers)
		{
			if (offer.ProductID == productID && offer.IsActive(now))
			{
				return offer;
			}
		}
		return null;
	}

	/// <summary>
	/// The running offer that started last, or null.
	/// </summary>
	public LimitedTimeOffer GetMostRecentOffer()
	{
		DateTime now = DKCTime.GetCurrentServerTime();
		LimitedTimeOffer mostRecent = null;
		foreach (LimitedTimeOffer offer in m_offers)
		{
			if (offer.IsActive(now) && (mostRecent == null || offer.StartTime > mostRecent.StartTime))
			{
				mostRecent = offer;
			}
		}
		return mostRecent;
	}

	/// <summary>
	/// The template's bundle bought under bundleName, the product's purchasing of the same index.
	/// The template is the event's, or when eventID is null the one the product's offer names.
	/// </summary>
	public LimitedTimeOfferDefinition.BundleData GetBundleData(string productID, string bundleName, string eventID)
	{
		if (eventID == null && !ProductIDToEventID.TryGetValue(productID, out eventID))
		{
			return null;
		}
		LimitedTimeOfferDefinition definition = m_database.GetDefinitionByStringId(eventID, true);
		int index = GetPurchasingIndex(productID, bundleName);
		if (definition == null || index < 0 || index >= definition.Bundles.Bundles.Count)
		{
			return null;
		}
		return definition.Bundles.Bundles[index];
	}

	/// <summary>
	/// The index of the product's base bundle (the one a first purchase starts from), or -1 when no
	/// running offer sells the product.
	/// </summary>
	public int GetBaseBundleTier(StoreProduct product)
	{
		LimitedTimeOffer offer = GetOfferByProductID(product.Identifier);
		return offer != null ? offer.BaseBundleIndex : -1;
	}

	/// <summary>
	/// The bundle bought moves the product's offer on, as its repeat type says.
	/// </summary>
	public void MarkOfferWithProductIdAsPurchased(string productID, string bundleName)
	{
		LimitedTimeOffer offer = GetOfferByProductID(productID);
		if (offer == null)
		{
			return;
		}
		offer.MarkBundlePurchased(GetPurchasingIndex(productID, bundleName));
		m_savedBundles[offer.GUID] = offer.BundleIndex;
		if (OnOffersUpdated != null)
		{
			OnOffersUpdated();
		}
	}

	private static int GetPurchasingIndex(string productID, string bundleName)
	{
		StoreProduct product;
		if (!Singleton<StoreManager>.Instance.Catalogue.TryGetProduct(productID, out product))
		{
			return -1;
		}
		return product.ProductPurchasing.FindIndex(purchasing => purchasing.Name == bundleName);
	}

	/// <summary>
	/// The offers with a leaderboard running when the event ends, each with LeaderboardIndex set to
	/// that leaderboard (-1 when none of its leaderboards holds the event's end).
	/// </summary>
	public List<LimitedTimeOffer> GetOffersForLeaderboard(TopEmployeeEvent leaderboardEvent)
	{
		DateTime eventEnd = DKCTime.ToDateTime(leaderboardEvent.EventEndTimestamp);
		var offers = new List<LimitedTimeOffer>();
		foreach (LimitedTimeOffer offer in m_offers)
		{
			LimitedTimeOfferDefinition definition = m_database.GetDefinitionByStringId(offer.EventID);
			if (definition.Leaderboards.Count > 0)
			{
				offer.LeaderboardIndex = offer.GetLeaderboardIndex(eventEnd);
				offers.Add(offer);
			}
		}
		return offers;
	}

	/// <summary>
	/// The reward of the template's leaderboard at that index, or null.
	/// </summary>
	public LimitedTimeOfferFactory.LeaderboardReward GetLeaderboardReward(string eventID, int leaderboardIndex)
	{
		LimitedTimeOfferDefinition definition = m_database.GetDefinitionByStringId(eventID, true);
		if (definition == null)
		{
			return null;
		}
		return LimitedTimeOfferFactory.CreateLeaderboardReward(definition, leaderboardIndex);
	}

	/// <summary>
	/// The rewards of the leaderboards the running offers are in now.
	/// </summary>
	public List<LimitedTimeOfferFactory.LeaderboardReward> GetCurrentLeaderboardRewards()
	{
		DateTime now = DKCTime.GetCurrentServerTime();
		var rewards = new List<LimitedTimeOfferFactory.LeaderboardReward>();
		foreach (LimitedTimeOffer offer in m_offers)
		{
			LimitedTimeOfferFactory.LeaderboardReward reward = GetLeaderboardReward(offer.EventID, offer.GetLeaderboardIndex(now));
			if (offer.IsActive(now) && reward != null)
			{
				rewards.Add(reward);
			}
		}
		return rewards;
	}

	/// <summary>
	/// The cards the most recent offer puts into the FOMO store today, or null.
	/// </summary>
	public LimitedTimeOfferFactory.FomoRewardOverrides GetFomoRewardOverrides()
	{
		LimitedTimeOffer offer = GetMostRecentOffer();
		if (offer == null)
		{
			return null;
		}
		return LimitedTimeOfferFactory.CreateFomoRewardOverrides(offer, DKCTime.GetCurrentServerTime());
	}

	public string Id { get { return GetType().Name; } }

	/// <summary>
	/// Keeps the bundle each bought offer has reached, by its message's GUID.
	/// </summary>
	public void SaveProfile()
	{
		DictionaryValue saved = KeyValueStorage.GrabDictionary(SavedBundlesKey);
		saved.BulkClear();
		foreach (var pair in m_savedBundles)
		{
			saved.BulkSet(pair.Key, pair.Value);
		}
		saved.FinishBulk();
	}

	public void LoadProfile()
	{
		m_savedBundles.Clear();
		DictionaryValue saved;
		if (KeyValueStorage.TryGetKeyValue(SavedBundlesKey, out saved))
		{
			foreach (var pair in saved)
			{
				m_savedBundles[pair.Key] = pair.Value;
			}
		}
	}

	public void PostLoadProfile()
	{
	}
}
