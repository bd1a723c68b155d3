/*
 * Sits between the game UI and the store layer. A purchase call records the chest or reward to
 * grant and the analytics data, disables profile saving, shows a darkening overlay and asks the
 * store to buy. The store's static success and failure events come back here. A success is either
 * parked until the app has finished loading, or run through PurchaseSucceededFlow: an optional
 * server receipt check, analytics, working out what to grant, a thank-you popup, the grant, then
 * CompleteTransaction, which saves and acknowledges. EndPurchaseProcessing resets the shared
 * per-purchase fields, and only one purchase is accepted at a time. The discount ladder index,
 * recent event purchases and subscription purchase states persist through SaveProfile and
 * LoadProfile.
 */
using Clicker.Core;
using Clicker.Services.FB;
using DataLoader;
using Fabric.Crashlytics;
using MiniJSON;
using MelriLor.Core;
using MelriLor.Core.Storage;
using MelriLor.PCubed;
using MelriLor.PCubed.Services;
using MelriLor.Store;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Store = MelriLor.Store;

// PurchaseManager
// Handles purchasing logic.
// Acts as a simple interface to the Product Catalogue and Store Manager
public class PurchaseManager : MonoBehaviour, IDataLoadable, IProfileDelegate, IInitialised
{
	// Custom events.
	public static event System.Action<StoreProduct, Chest, RewardDefinition> PurchaseSucceeded;
	/// <summary>
	/// Raised after the grant step, later than PurchaseSucceeded, which fires before any popup or
	/// grant. Both pass the same product, chest and reward, and either of the last two may be null.
	/// </summary>
	public static event System.Action<StoreProduct, Chest, RewardDefinition> PurchaseAwarded;
	/// <summary>
	/// Carries the store's error string. OnPurchaseFailed raises it only after the per-purchase
	/// state has been reset.
	/// </summary>
	public static event System.Action<string> PurchaseFailed;
	/// <summary>
	/// Raised only from the successful branch of CompleteTransaction. The Purchasing argument comes
	/// from a lookup by bundle name, falling back to a lookup by store product identifier.
	/// </summary>
	public static event System.Action<StoreProduct, Store.Purchasing> TransactionCompleted;
	public static System.Action<Subscription> SubscriptionDataRecieved;

	// Constants
	#region constants
	public const int GEM_PACK_COUNT = 5;
	public const string GEM_PACK_NAME_FORMAT = "GemPack{0}";
	public const string GEM_PACK_DISCOUNT_NAME_FORMAT = "GemPack{0}Discount";
	public const string GEM_PACK_DISCOUNT_PURCHASING_NAME = "default";

	public const string MONTHLY_CARD_NAME = "MonthlyCard";
	/// <summary>
	/// Compared against Product.Category in PurchaseSucceededFlow, so a monthly card product with
	/// neither a chest nor a reward is still accepted.
	/// </summary>
	public const string MONTHLY_CARD_CATEGORY = "MonthlyCard";

	public const string INVEST_SUB_NAME = "InvestmentScheme";

	/// <summary>
	/// Storage keys for the three blocks SaveProfile writes (ladder index, recent event purchases,
	/// subscription states); LoadProfile reads back the same keys.
	/// </summary>
	private const string PURCHASE_PROFILE_KEY = "dkc:sm";
	private const string RECENT_EVENT_PURCHASE_PROFILE_KEY = "dkc:sm:rp";
	private const string SUBSCRIPTION_STATES_PROFILE_KEY = "dkc:sm:sub";
	#endregion

	public enum StorePosition // keep in this order, used on ui
	{
		Top,
		Gems,
		Gold,
		Investment,
		MonthlyCard
	}

	public enum PVPHubPosition
	{
		Top,
		Fomo,
		Keys
	}

	/// <summary>
	/// The values are ordered: UpdateSubscription tests purchaseState &lt; FirstTimeSubscription to
	/// detect "never subscribed", so None must stay the lowest value.
	/// </summary>
	public enum SubscriptionPurchaseType : int
	{
		None,                // Transaction not fired yet or subscription product doesn't exist.
		FirstTimeSubscription,
		Renewal,
		Reactivation,
	}

	/// <summary>
	/// Copied into m_purchaseAnalyticsData when a purchase starts, then copied again by the flow
	/// before its first yield. PreviousUI drives the limited-time-offer CTA events, and
	/// ImpressionName drives the generic CTA conversion event.
	/// </summary>
	public struct PurchaseAnalyticsData
	{
		public string PreviousUI;

		// Optional Pop Up data.
		public string ImpressionName;
		public CTAAnalyticGenerator.CTACategory Category;
		public string SubCategory;
	}

	// Private variables
	private StoreManager m_store;
	private ProductCatalogue m_catalogue;
	private GemToGoldDatabase m_gemToGoldDatabase;
	/// <summary>
	/// Set from a discount product's "index" property when its transaction completes, and persisted
	/// under LadderIndex.
	/// </summary>
	private int m_discountLadderIndex;

	// Queued parameters.
	private StorePosition m_queuedScrollPosition;
	/// <summary>
	/// Stored only for the store and PVP hub UI to read back through the Queued* properties.
	/// </summary>
	private PVPHubPosition m_queuedPvpScrollPosition;

	// Current purchase data
	private Chest m_chestToProcess = null;
	/// <summary>
	/// Chest and reward chosen by the caller at purchase time. Both are null for transactions that
	/// arrive without a purchase call here, such as parked ones, so the flow falls back to deriving
	/// them from the product.
	/// </summary>
	private RewardDefinition m_rewardToProcess = null;
	private PurchaseAnalyticsData m_purchaseAnalyticsData = default;
	/// <summary>
	/// Resolved bundle name; when no bundle name is passed it falls back to
	/// product.PurchaseInformation.Name.
	/// </summary>
	private string m_bundleName;
	/// <summary>
	/// Gate checked by both purchase entry points: while true, new purchase requests are dropped.
	/// </summary>
	private bool m_isProcessingPurchase;
	/// <summary>
	/// Set on the deferred path so OnPurchaseSucceeded skips parking and the flow skips its load
	/// wait.
	/// </summary>
	private bool m_isProcessingDeferredPurchase;
	/// <summary>
	/// Successful transactions that arrived before the app was ready, de-duplicated by
	/// TransactionId. FixIncompletedTransactions replays them.
	/// </summary>
	private List<Transaction> m_pendingTransactions;
	/// <summary>
	/// Set by FixIncompletedTransactionsFlow and cleared by EndPurchaseProcessing; the replay loop
	/// waits on it to learn when each replayed transaction has finished.
	/// </summary>
	private bool m_isFixingTransaction;

	// Recent purchases used for analytics.
	private Dictionary<string, RecentEventPurchase> m_recentEventPurchases = new Dictionary<string, RecentEventPurchase>();
	/// <summary>
	/// Set by AddRecentEventPurchase so that OnPurchaseFailed can remove the recent-event record of
	/// a purchase the store rejected.
	/// </summary>
	private string m_mostRecentPurchaseId;
	private string m_mostRecentPurchaseBundle;

	/// <summary>
	/// Holds at most one entry per product id, because SetSubscriptionPurchaseState removes any
	/// existing entry before adding a new one.
	/// </summary>
	private List<SubscriptionPurchaseState> m_subscriptionPurchaseStates = new List<SubscriptionPurchaseState>();

	// Public variables
	public ProductCatalogue Catalogue { get { return m_catalogue; } }
	public GemToGoldDatabase GemToGoldDatabase { get { return m_gemToGoldDatabase; } }
	public int DiscoutLadderIndex { get { return m_discountLadderIndex; } }
	public StorePosition QueuedStoreState { get { return m_queuedScrollPosition; } }
	public PVPHubPosition QueuedPvpStoreState { get { return m_queuedPvpScrollPosition; } }
    /// <summary>
    /// Reflects m_isProcessingPurchase, which is true from a purchase request until
    /// EndPurchaseProcessing.
    /// </summary>
    public bool IsProcessingTransaction { get { return m_isProcessingPurchase; } }

	#region Events

	// Awake
	private void Awake()
	{
		// Init vars.
		m_store = Singleton<StoreManager>.Instance;
		// OnEnable subscribes to m_catalogue, so the catalogue must be fetched here; Unity runs
		// Awake before OnEnable.
		m_catalogue = m_store.Catalogue;
		m_pendingTransactions = new List<Transaction>();
	}

	// OnEnable
	private void OnEnable()
	{
		// The store events are static, so they are removed again in OnDisable to stop a disabled
		// manager from receiving callbacks.
		StoreManager.PurchaseSucceeded += OnPurchaseSucceeded;
		StoreManager.PurchaseFailed += OnPurchaseFailed;
		StoreManager.PurchaseFinished += OnPurchaseFinished;
		m_catalogue.CatalogueUpdated += OnCatalogueUpdated;
	}

	// OnDisable
	private void OnDisable()
	{
		StoreManager.PurchaseSucceeded -= OnPurchaseSucceeded;
		StoreManager.PurchaseFailed -= OnPurchaseFailed;
		StoreManager.PurchaseFinished -= OnPurchaseFinished;
		m_catalogue.CatalogueUpdated -= OnCatalogueUpdated;
	}
    #endregion

    public void Initialise()
    {
    }

    public void Shutdown()
    {
    }

    #region Callbacks

    private void OnCatalogueUpdated()
	{
	}

	private bool IsSubscription(Transaction transaction)
	{
		// Returns false rather than throwing when the transaction or its product is null.
		return transaction != null && transaction.Product != null && transaction.Product.Subscription;
	}

	// Called when the store manager reports a purchase succeded.
	private void OnPurchaseSucceeded(Transaction transaction)
	{
		// Either runs the success flow now or parks the transaction for
		// FixIncompletedTransactions.
		DKCLog.Log("PurchaseManager::OnPurchaseSucceeded " + transaction.ProductIdentifier + " " + transaction.BundleName);

		SceneTransitionManager sceneManager = ManagerCollection.Get<SceneTransitionManager>();
		// A transaction is parked while the app is still loading or while the WelcomeBackMessage
		// section is current.
		if (App.CurrentLoadStep < App.LoadStep.Complete || sceneManager.CurrentSectionType == PopupType.WelcomeBackMessage)
		{
			// Deferred purchases and subscriptions are never parked; they fall through to the
			// flow, which itself waits for loading unless the purchase is deferred.
			if (!m_isProcessingDeferredPurchase && !IsSubscription(transaction))
			{
				// Throw the transaction in to the incomplete transactions list.
				// FixIncompletedTransactions will run these when the app is ready.
				bool isNewTransaction = true;
				// Linear scan by TransactionId, so a store that reports the same transaction twice
				// while loading leaves only one pending entry.
				for (int iPending = 0; iPending < m_pendingTransactions.Count; ++iPending)
				{
					if (m_pendingTransactions[iPending].TransactionId == transaction.TransactionId)
					{
						isNewTransaction = false;
						break;
					}
				}

				if (isNewTransaction)
				{
					m_pendingTransactions.Add(transaction);
					DKCLog.Log("PurchaseManager::OnPurchaseSucceeded transaction put into incomplete list to process later. Receipt: {0}. Incomplete transactions count: {1}",
						transaction.TransactionId, m_pendingTransactions.Count);
				}

				// Free the UI from waiting - the app isn't ready for delivering the product yet.
				EndPurchaseProcessing();
				return;
			}
		}

		// The flow runs as a coroutine, so this handler returns before the purchase has been
		// verified or granted.
		StartCoroutine(PurchaseSucceededFlow(transaction));
	}

	/// <summary>
	/// Called on every exit of the flow and on failure. Clearing m_isFixingTransaction here is what
	/// releases the WaitUntil in FixIncompletedTransactionsFlow. It hides the overlay but leaves
	/// the save flag alone; CompleteTransaction and OnPurchaseFailed re-enable saving.
	/// </summary>
	private void EndPurchaseProcessing()
	{
		m_isProcessingPurchase = false;
		m_isProcessingDeferredPurchase = false;
		m_chestToProcess = null;
		m_rewardToProcess = null;
		m_purchaseAnalyticsData = default(PurchaseAnalyticsData);
		m_isFixingTransaction = false;

		// Hides only the overlay registered under the PurchaseManager flag, matching the
		// ShowDarkenator calls in this manager.
		ManagerCollection.Get<FullScreenDarkenator>().HideDarkenator(DarkenatorFlag.PurchaseManager);
	}

	// Optionally show UI after processing the purchase.
	private bool ShouldShowUI(Transaction transaction)
	{
		var sceneManager = ManagerCollection.Get<SceneTransitionManager>();
		PopupType currentPopupType = sceneManager.CurrentSectionType;

		// UI is shown only once loading is complete. For a subscription it also needs the Store or
		// Settings popup current and no replay in progress. For example, a non-subscription being
		// replayed still shows UI, while a subscription bought from the Store during a replay does
		// not.
		bool shouldShowUI = App.CurrentLoadStep >= App.LoadStep.Complete
							&& (currentPopupType == PopupType.Store || currentPopupType == PopupType.Settings || !IsSubscription(transaction))
							&& (!m_isFixingTransaction || !IsSubscription(transaction));

		return shouldShowUI;
	}

	// Called when a purchase succeeds to initiate any server based processing.
	// I.e. Chest Logic/Unlocking the bundle product / etc
	private IEnumerator PurchaseSucceededFlow(Transaction transaction)
	{
		DKCLog.Log("PurchaseManager::PurchaseSucceededFlow " + transaction.ProductIdentifier + " " + transaction.BundleName);

		// These fields are shared and are cleared by EndPurchaseProcessing, so the flow works on
		// local copies taken before its first yield.
		Chest chestBeingProcessed = m_chestToProcess;
		RewardDefinition rewardBeingProcessed = m_rewardToProcess;
		PurchaseAnalyticsData analyticsDataForPurchase = m_purchaseAnalyticsData;
		// Polls once per frame until loading completes. A deferred purchase skips this wait.
		if (App.CurrentLoadStep < App.LoadStep.Complete && !m_isProcessingDeferredPurchase)
		{
			DKCLog.Log("PurchaseManager::PurchaseSucceededFlow | Waiting for app to load");
			while (App.CurrentLoadStep < App.LoadStep.Complete)
			{
				yield return 0;
			}
		}

		// Bool to toggle remote verification setting
		bool isRemoteVerificationEnabled = false;

		// get toggle value
		RemoteSettingsManager remoteSettingsManager = ManagerCollection.Get<RemoteSettingsManager>();

		// this check shouldn't be necessary if all of the code is run in order correctly
		if (remoteSettingsManager != null)
		{
			var settings = remoteSettingsManager.RemoteSettings;
			// Verification stays off when the remote settings manager is missing.
			isRemoteVerificationEnabled = settings.Settings.IsRemoteVerificationEnabled;
		}

		DKCLog.Log("PurchaseManager::PurchaseSucceededFlow | IsVerificationEnabled: {0}", isRemoteVerificationEnabled);

		if (isRemoteVerificationEnabled)
		{
			// Saving stays disabled during verification. The failure branch re-enables it, and
			// otherwise CompleteTransaction does.
			EnableSaving(false);

			// Verify receipt against store.
			AsyncPCubedOperation<bool> validateReceiptRequest = VerifyReceipt(transaction.Product.Identifier, transaction.Receipt, transaction.Product.Subscription);
			// Suspends the flow until the receipt validation request finishes.
			yield return StartCoroutine(validateReceiptRequest.Wait());

			if (!validateReceiptRequest.IsSuccessful)
			{
				// On failure the transaction is completed with successfulTransaction false:
				// nothing is granted, the store transaction is not finished and no offer is
				// marked, but the recent-event record is removed and the profile is saved.
				DKCLog.Log("PurchaseManager::PurchaseSucceededFlow | Receipt not verified");

				EnableSaving(true);

				// Throw an error.
				string error = string.Format("Could not verify purchase: {0}, {1}", transaction.Product.Identifier, transaction.BundleName);
				DKCLog.Error(error);

				// Log on crashlytics and fabric.
				Crashlytics.RecordCustomException("PurchaseVerificationException", error, new StackTrace());

				// UI logic before we end processing, because ending processing cleans up the chest and reward data.
				bool shouldShowPopup = ShouldShowUI(transaction) && !m_isFixingTransaction;

				// Mark transaction as complete.
				CompleteTransaction(transaction, false);

				// This also clears m_isFixingTransaction, which is why shouldShowPopup was
				// captured before the call.
				EndPurchaseProcessing();

				// Show errror popup.
				if (shouldShowPopup)
				{
					StartCoroutine(ShowVerificationErrorPopup());
				}
				yield break;
			}

			DKCLog.Log("PurchaseManager::PurchaseSucceededFlow | Receipt verified");

			if (transaction.Product.Subscription)
			{
				// The subscription record is built from the verification response, so it is only
				// updated when verification ran and succeeded.
				UpdateSubscription(transaction.Product.Identifier, transaction.Receipt, validateReceiptRequest.Request);
			}
		}

		// Analytics are sent before the chest or reward is resolved, using the snapshot taken at
		// the start of the flow.
		SendPurchaseAnalytics(transaction, analyticsDataForPurchase);

		if (chestBeingProcessed == null)
		{
			// Limited-time-offer products take their chest from the recent-event record or the
			// currently running offer. All other products read the "chest_id" property.
			if (transaction.Product.Category == "LimitedTimeOfferEvent")
			{
				chestBeingProcessed = GetChestFromRecentOffer(transaction);
				if (chestBeingProcessed == null)
				{
					string error = string.Format("Could not find chest for recent offer: {0}, {1}", transaction.Product.Identifier, transaction.BundleName);
					DKCLog.Error(error);

					// Log on crashlytics and fabric.
					Crashlytics.RecordCustomException("PurchaseException", error, new StackTrace());

					// Mark transaction as complete.
					CompleteTransaction(transaction, false);

					EndPurchaseProcessing();
					yield break;
				}
			}
			else
			{
				LoadChestFromProduct(transaction.Product, out chestBeingProcessed);
			}

			if (chestBeingProcessed != null)
			{
				// A chest made for this transaction is marked not saveable, as the purchase entry
				// point also does for caller-supplied chests.
				chestBeingProcessed.IsSaveable = false;
			}
		}

		if (chestBeingProcessed == null && rewardBeingProcessed == null)
		{
			// A reward is looked up only when there is no chest, so a product with both properties
			// grants the chest.
			LoadRewardFromProduct(transaction.Product, out rewardBeingProcessed);
		}

		// Subscriptions and monthly card transactions can have rewards that are packaged with these
		// Items.
		bool hasOngoingRewards = transaction.Product.Subscription || (transaction.Product.Category == MONTHLY_CARD_CATEGORY);
		// For example, a subscription with no chest_id or reward_id passes this check and later
		// only completes the transaction, while an ordinary product without either is abandoned
		// here without being completed.
		if (!hasOngoingRewards && chestBeingProcessed == null && rewardBeingProcessed == null)
		{
			string error = string.Format("No chest or reward found in product: {0}", transaction.Product);
			DKCLog.Error(error);

			// Log on crashlytics and fabric.
			Crashlytics.RecordCustomException("PurchaseException", error, new StackTrace());

			EndPurchaseProcessing();
			yield break;
		}

		// Listener exceptions are logged and swallowed so that one failing subscriber cannot stop
		// the grant.
		try
		{
			DKCLog.Log("PurchaseManager::PurchaseSucceeded");
			if (PurchaseSucceeded != null)
			{
				PurchaseSucceeded(transaction.Product, chestBeingProcessed, rewardBeingProcessed);
			}
		}
		catch (Exception e)
		{
			DKCLog.Exception(e);
		}

		// The overlay is hidden before the thank-you popup loads so that it does not cover the
		// popup.
		ManagerCollection.Get<FullScreenDarkenator>().HideDarkenator(DarkenatorFlag.PurchaseManager);

		// Check for optional UI show at end of transaction.
		LimitedTimeOffer offer = null;

		if (chestBeingProcessed != null)
		{
			// The chest's own offer is preferred, and the recent-event record is the fallback.
			offer = chestBeingProcessed.Offer;
		}

		if (offer == null)
		{
			offer = GetRecentLimitedOffer(transaction);
		}

		if (ShouldShowUI(transaction))
		{
			var sceneManager = ManagerCollection.Get<SceneTransitionManager>();

			// Open thank you popup.
			yield return StartCoroutine(sceneManager.LoadPopupAysnc(PopupType.ThankYou));
			// If the popup cannot be found, the flow ends without granting or completing the
			// transaction.
			ThankYouPopup popup = sceneManager.GetCurrentPopup<ThankYouPopup>();
			if (popup == null)
			{
				DKCLog.Log("PurchaseManager::PurchaseSucceededFlow | Could not find ThankYouPopup");

				EndPurchaseProcessing();
				yield break;
			}

			// False for subscription or monthly card purchases that carry nothing beyond their
			// ongoing rewards; the popup receives this flag.
			bool hasReward = chestBeingProcessed != null || rewardBeingProcessed != null;
			popup.Initialise(transaction.Product, offer, hasReward);

			DKCLog.Log("PurchaseManager::PurchaseSucceededFlow | Waiting for ThankYouPopup to close");
			yield return popup.WaitForClose();
		}

		// Exactly one grant path runs, and each one ends in CompleteTransaction(transaction).
		if (chestBeingProcessed != null)
		{
			DKCLog.Log("PurchaseManager::PurchaseSucceededFlow | Claim chest");
			yield return StartCoroutine(ClaimChest(chestBeingProcessed, transaction, offer));
		}
		else if (rewardBeingProcessed != null)
		{
			DKCLog.Log("PurchaseManager::PurchaseSucceededFlow | Claim reward");
			ClaimReward(rewardBeingProcessed, transaction);
		}
		else
		{
			// Mark transaction as complete.
			CompleteTransaction(transaction);
		}

		try
		{
			DKCLog.Log("PurchaseManager::PurchaseAwarded");
			if (PurchaseAwarded != null)
			{
				PurchaseAwarded(transaction.Product, chestBeingProcessed, rewardBeingProcessed);
			}
		}
		catch (Exception e)
		{
			DKCLog.Exception(e);
		}

		// Normal end of the flow; this resets shared state and releases any pending replay wait.
		EndPurchaseProcessing();
	}

	/// <summary>
	/// Returns null when GetReceiptDataFromPlatformReceipt gives null, which happens on any
	/// platform other than Android or iOS, and only logs the error in that case.
	/// </summary>
	private AsyncPCubedOperation<bool> VerifyReceipt(string identifier, string receipt, bool isSubscription)
	{
		AsyncPCubedOperation<bool> validateReceiptRequest = null;

		// Construct dictionary object out of receipt data.
		Dictionary<string, object> receiptData = GetReceiptDataFromPlatformReceipt(receipt);

		if (receiptData != null)
		{
			Debug.Log("PurchaseManager::PurchaseSucceededFlow | Starting receipt verification on receipt: " + receipt);

			// Verify.
			ReceiptService receiptService = ManagerCollection.Get<OnlineServiceManager>().GetPCubedService<ReceiptService>();
			if (isSubscription)
			{
				// Subscription receipts pass the extra "subscription" argument to ValidateReceipt.
				validateReceiptRequest = receiptService.ValidateReceipt(receiptData, "subscription");
			}
			else
			{
				validateReceiptRequest = receiptService.ValidateReceipt(receiptData);
			}
		}
		else
		{
			string error = string.Format("Could not verify purchase due to invalid receipt data: {0}, {1}", identifier, receipt);
			DKCLog.Error(error);
		}

		return validateReceiptRequest;
	}

	/// <summary>
	/// Public coroutine that re-checks a subscription receipt, updates the stored subscription and
	/// tracks analytics. It touches no per-purchase state and grants nothing.
	/// </summary>
	public IEnumerator ReverifySubscription(string identifier, string receipt)
	{
		// Verify.
		AsyncPCubedOperation<bool> validateReceiptRequest = VerifyReceipt(identifier, receipt, true);
		yield return StartCoroutine(validateReceiptRequest.Wait());

		if (!validateReceiptRequest.IsSuccessful)
		{
			DKCLog.Log("PurchaseManager::ReverifySubscription | Receipt not verified");

			// Throw an error.
			string simpleDescription = "Could not re-verify purchase: " + identifier;
			string detailDescription = simpleDescription + ".\nReceipt: " + receipt;
			DKCLog.Error(detailDescription);

			// Log on crashlytics and fabric.
			Crashlytics.RecordCustomException("PurchaseVerificationException", simpleDescription, new StackTrace());
			yield break;
		}

		DKCLog.Log("PurchaseManager::ReverifySubscription | Receipt verified");
		UpdateSubscription(identifier, receipt, validateReceiptRequest.Request);

		// Track transaction.
		// Don't generate a chest on this API function.
		{
			string chestId = null;
			string category = "Base";
			string subCategory = null;

			SubscriptionPurchaseType purchaseState = GetSubscriptionPurchaseState(identifier);
			// A missing state defaults to Renewal here, whereas SendPurchaseAnalytics defaults it
			// to FirstTimeSubscription.
			if (purchaseState == SubscriptionPurchaseType.None)
			{
				DKCLog.Error("Missing subscription purchase state for " + identifier + ". Defaulting to Renewal.");
				purchaseState = SubscriptionPurchaseType.Renewal;
			}

			subCategory = purchaseState.ToString();
			DKCLog.Debug(string.Format("Tracking subscription purchase for {0}: {1}", identifier, subCategory));

			// Track analytics for this transaction.
			StoreProduct product = null;
			// Analytics are skipped and an error is logged when the identifier is no longer in the
			// catalogue.
			if (m_catalogue.TryGetProduct(identifier, out product))
			{
				// Can't track analytics if there is no valid product.
				Tracking.TrackPurchaseAnalytics(product, product.PurchaseInformation.ProductIdentifier, receipt, chestId, category, subCategory);
			}
			else
			{
				DKCLog.Error(string.Format("Can't track purchase analytics for {0} as the product is not listed in the catalogue.", identifier));
			}
		}
	}

	/// <summary>
	/// Checks the response shape step by step (successful request, a "receipt" key, dictionary
	/// type), builds a Subscription from it, then maps the SubscriptionManager add result to a
	/// purchase type.
	/// </summary>
	private void UpdateSubscription(string productIdentifier, string receipt, Request verifyReceiptRequest)
	{
		// Validate response.
		if (verifyReceiptRequest == null || !verifyReceiptRequest.IsSuccessful)
		{
			Debug.LogError("PurchaseManager: VerifyReceipt was unsuccessful");
			return;
		}

		if (verifyReceiptRequest.ResponseData == null || !verifyReceiptRequest.ResponseData.ContainsKey("receipt"))
		{
			Debug.LogError("PurchaseManager: VerifyReceipt returned no receipt data");
			return;
		}

		var receipts = verifyReceiptRequest.ResponseData["receipt"] as Dictionary<string, object>;
		if (receipts == null)
		{
			Debug.LogError("PurchaseManager: VerifyReceipt response is incorrect format");
			return;
		}

		// Construct subscription object from response.
		Subscription subscription = Subscription.ConstructFromDataTree(productIdentifier, receipt, receipts);
		if (subscription == null)
		{
			Debug.LogError("PurchaseManager: UpdateSubscription failed to generate subscription tracking info");
			return;
		}

		SubscriptionPurchaseType purchaseState = GetSubscriptionPurchaseState(productIdentifier);
		SubscriptionPurchaseType updatedPurchaseState = purchaseState;

		SubscriptionManager subscriptionManager = ManagerCollection.Get<SubscriptionManager>();
		SubscriptionManager.AddSubscriptionResult addResult = subscriptionManager.AddSubscription(subscription);
		switch (addResult)
		{
			case SubscriptionManager.AddSubscriptionResult.NewSub:
				// For example, a stored state of None becomes FirstTimeSubscription, while a
				// stored FirstTimeSubscription, Renewal or Reactivation becomes Reactivation.
				updatedPurchaseState = (purchaseState < SubscriptionPurchaseType.FirstTimeSubscription ? SubscriptionPurchaseType.FirstTimeSubscription : SubscriptionPurchaseType.Reactivation);
				break;
			case SubscriptionManager.AddSubscriptionResult.RenewExistingSub:
				updatedPurchaseState = SubscriptionPurchaseType.Renewal;
				break;
			case SubscriptionManager.AddSubscriptionResult.ContinueExistingSub:
				// If there's already an existing subscription, then we keep the currently stored subscription purchase type.
				break;
		}

		// Always written, even for ContinueExistingSub, which re-adds the unchanged type at the
		// end of the list.
		SetSubscriptionPurchaseState(productIdentifier, updatedPurchaseState);

		// Cleanup invalid subscriptions.
		// Only remove the subscription from the tracking queue, 
		// don't delete it from subscription manager.
		// Subscription manage deals with that.
		for (int i = m_subscriptionPurchaseStates.Count - 1; i >= 0; --i)
		{
			// The loop walks backwards so RemoveAt(i) does not shift indices it has yet to visit.
			// Entries whose product is no longer in the catalogue are dropped, including,
			// possibly, the one just set.
			SubscriptionPurchaseState sub = m_subscriptionPurchaseStates[i];
			bool exists = m_catalogue.ContainsProduct(sub.ProductID);

			if (!exists)
			{
				m_subscriptionPurchaseStates.RemoveAt(i);
			}
		}
	}

	/// <summary>
	/// Prefers the chest id saved when the offer purchase started. Otherwise it falls back to the
	/// bundle chest of an offer that is still live for this product.
	/// </summary>
	private Chest GetChestFromRecentOffer(Transaction transaction)
	{
		LimitedTimeOffer recentOffer = GetRecentLimitedOffer(transaction);
		if (recentOffer != null)
		{
			// Get the Chest
			string chestId = GetChestIdFromRecentEventPurchase(transaction.Product.Identifier, transaction.BundleName);

			DKCLog.Log("PurchaseManager::GetChestFromRecentOffer | Chest: {0}", chestId);

			Chest chest = ManagerCollection.Get<ChestManager>().MakeChest(chestId);
			return chest;
		}
		else
		{
			// The fallback needs the offer to still be running; if it has expired, the lookup logs
			// an error and returns null.
			recentOffer = GetCurrentLimitedOffer(transaction);
			if (recentOffer != null)
			{
				Chest chest = ManagerCollection.Get<ChestManager>().MakeChest(recentOffer.BundleData.ChestID);
				return chest;
			}
		}

		return null;
	}

	/// <summary>
	/// Returns null if any link is missing: the recent-event record, the offer definition or the
	/// bundle data. The bundle data is only checked for existence and is not used further.
	/// </summary>
	private LimitedTimeOffer GetRecentLimitedOffer(Transaction transaction)
	{
		// Retrieve recent purchase from transaction.
		RecentEventPurchase recentPurchase = GetRecentEventPurchase(transaction.Product.Identifier, transaction.BundleName);
		if (recentPurchase == null)
		{
			// No recent purchase, nothing to do.
			return null;
		}

		DKCLog.Log("PurchaseManager::PurchaseSucceededFlow | GetRecentLimitedOffer: {0} ", recentPurchase.EventId);
		LimitedTimeOfferDefinition definition = ManagerCollection.Get<LimitedTimeOfferManager>().Database.GetDefinitionByStringId(recentPurchase.EventId, true);
		if (definition == null)
		{
			return null;
		}

		// Rebuilds an offer object from the stored event id and the definition's event data,
		// without tracking.
		LimitedTimeOffer offer = new LimitedTimeOffer().LoadForRewardUntracked(recentPurchase.EventId, definition.EventData);

		// Get the bundle data.
		LimitedTimeOfferDefinition.BundleData bundleData = ManagerCollection.Get<LimitedTimeOfferManager>().GetBundleData(transaction.Product.Identifier, transaction.BundleName, recentPurchase.EventId);
		if (bundleData == null)
		{
			string error = string.Format("Could not get BundleData from Successful transaction {0} with ID {1} and BundleName {2}", transaction.TransactionId, transaction.Product.Identifier, transaction.BundleName);
			DKCLog.Error(error);

			return null;
		}

		return offer;
	}

	/// <summary>
	/// Looks the offer up by product id and passes a null event id for the bundle lookup. It
	/// returns null, with an error log, if either lookup fails.
	/// </summary>
	private LimitedTimeOffer GetCurrentLimitedOffer(Transaction transaction)
	{
		LimitedTimeOffer offer = ManagerCollection.Get<LimitedTimeOfferManager>().GetOfferByProductID(transaction.Product.Identifier);
		if (offer != null)
		{
			LimitedTimeOfferDefinition.BundleData bundleData = ManagerCollection.Get<LimitedTimeOfferManager>().GetBundleData(transaction.Product.Identifier, transaction.BundleName, null);
			if (bundleData == null)
			{
				string error = string.Format("Could not get BundleData from Successful transaction {0} with ID {1} and BundleName {2}", transaction.TransactionId, transaction.Product.Identifier, transaction.BundleName);
				DKCLog.Error(error);

				return null;
			}
		}
		else
		{
			string error = string.Format("Could not get BundleData from Successful transaction {0} for Event that has expired with ID {1} and BundleName {2}", transaction.TransactionId, transaction.Product.Identifier, transaction.BundleName);
			DKCLog.Error(error);

			return null;
		}
		return offer;
	}

	/// <summary>
	/// Sets LastIAPId first so that economy tracking raised while the chest is granted is
	/// attributed to this IAP.
	/// </summary>
	private IEnumerator ClaimChest(Chest chest, Transaction transaction, LimitedTimeOffer offer)
	{
		EconomyTracking.LastIAPId = DetermineIAPId(transaction);

		var chestRewardManager = ManagerCollection.Get<ChestRewardManager>();
        if (ShouldShowUI(transaction))
		{
			// With UI, the animated obtain routine is awaited. Without UI, the chest is prepared
			// and its rewards collected immediately.
			yield return chestRewardManager.ObtainChestRoutine(chest, EconomyTracking.Context.IAP, offer);
		}
		else
		{
			// We're not showing the UI, just Prepare and CollectRewards instead.
			chestRewardManager.PrepareChest(chest, offer, EconomyTracking.Context.IAP);
			chestRewardManager.CollectChestRewards(chest);
		}

		// Mark transaction as complete.
		CompleteTransaction(transaction);
	}

	/// <summary>
	/// Applies the reward with a fixed set of multiplier flags in the IAP context, then completes
	/// the transaction.
	/// </summary>
	private void ClaimReward(RewardDefinition reward, Transaction transaction)
	{
		EconomyTracking.LastIAPId = DetermineIAPId(transaction);

		// Default multipliers.
		MultiplierTypes multipliers =
			MultiplierTypes.Spell |
			MultiplierTypes.Trophy |
			MultiplierTypes.Wheel |
			MultiplierTypes.OnlyOnline;

		var rewardManager = ManagerCollection.Get<RewardManager>();
		rewardManager.ApplyReward(reward, multipliers, EconomyTracking.Context.IAP);

		// Mark transaction as complete.
		CompleteTransaction(transaction);
	}

	/// <summary>
	/// Prefers the transaction's own ProductIdentifier, then the product's PurchaseInformation
	/// identifier, and returns null with a warning if neither exists.
	/// </summary>
	private string DetermineIAPId(Transaction transaction)
	{
		string iapId = null;

		if (transaction.ProductIdentifier != null)
		{
			iapId = transaction.ProductIdentifier;
		}
		else if (transaction.Product != null && transaction.Product.PurchaseInformation != null)
		{
			iapId = transaction.Product.PurchaseInformation.ProductIdentifier;
		}
		else
		{
			DKCLog.Warning("Unable to determine IAP id for transaction as it is missing purchase information.");
		}

		return iapId;
	}

	/// <summary>
	/// The order matters: the event is raised, offers are marked, the ladder is updated and the
	/// recent record removed, then the profile is saved. The save comes before FinishTransaction,
	/// so the grant and the cleared records are written before the store is told the transaction is
	/// done.
	/// </summary>
	private void CompleteTransaction(Transaction transaction, bool successfulTransaction = true)
	{
		DKCLog.Log("PurchaseManager::CompleteTransaction");
		if (successfulTransaction)
		{
			if (TransactionCompleted != null)
			{
				// Find the Store.Purchasing.
				Store.Purchasing purchasing = transaction.Product.GetPurchasingByName(transaction.BundleName);
				if (purchasing == null)
				{
					purchasing = transaction.Product.GetPurchasingFromPurchaseProductIdentifier(transaction.ProductIdentifier);
				}

				TransactionCompleted(transaction.Product, purchasing);
			}

			// Mark any offers that use this product.
			MarkOffersAsPurchased(transaction.Product, transaction.BundleName);

			UpdateDiscountLadder(transaction.Product);
		}

		// Runs for failed completions too, so a failed verification also drops the offer record.
		RemoveRecentEventPurchase(transaction.Product.Identifier, transaction.BundleName);

		// Save.
		// Ensure saving is re-enabled.
		EnableSaving(true);
		// Writes this manager's keys, then saves and flushes the whole profile queue immediately.
		SaveProfile();
		SingletonInstance<Profile>.Instance.SaveAll();
		SingletonInstance<Profile>.Instance.ProcessSaveQueueNow(true, false);

		if (successfulTransaction)
		{
			// Acknowledge transaction.
			Singleton<StoreManager>.Instance.FinishTransaction(transaction);

			// Close transaction at pcubed.
			if (!transaction.Product.Subscription)
			{
				// Subscriptions skip the receipt close.
				Dictionary<string, object> receiptData = GetReceiptDataFromPlatformReceipt(transaction.Receipt);

				if (receiptData != null)
				{
					ReceiptService receiptService = ManagerCollection.Get<OnlineServiceManager>().GetPCubedService<ReceiptService>();
					var requestReceiptClose = receiptService.CloseReceipt(receiptData);
					// The close request is started but not awaited; the method returns before it
					// finishes.
					StartCoroutine(requestReceiptClose.Wait());
				}
			}
		}
	}

	private void MarkOffersAsPurchased(StoreProduct product, string bundleName)
	{
		// Mark any offers that use this product.
		LimitedTimeOfferManager offerManager = ManagerCollection.Get<LimitedTimeOfferManager>();
		// Marks the offer for this product and bundle as purchased, then saves the offer manager's
		// profile.
		offerManager.MarkOfferWithProductIdAsPurchased(product.Identifier, bundleName);
		offerManager.SaveProfile();
	}

	private bool UpdateDiscountLadder(StoreProduct product)
	{
		bool isDiscountProduct = false;

		// The match is case-sensitive on the identifier. A missing or non-numeric "index" property
		// parses to 0. For example, "3" sets the ladder to 3, and an absent property resets it to
		// 0.
		if (product.Identifier.Contains("Discount"))
		{
			string index;
			product.Properties.TryGetValue("index", out index);

			int indexValue = 0;
			int.TryParse(index, out indexValue);

			m_discountLadderIndex = indexValue;

			isDiscountProduct = true;
		}

		return isDiscountProduct;
	}

	// Called when the store manager reports a purchase has failed.
	private void OnPurchaseFailed(string error)
	{
		// If the purchase was for an event (LTO) and the purchase failed, remove it from the list.
		if (!string.IsNullOrEmpty(m_mostRecentPurchaseId) && !string.IsNullOrEmpty(m_mostRecentPurchaseBundle))
		{
			// The recent-event record is removed only when both the id and the bundle were
			// recorded, which only AddRecentEventPurchase does.
			RemoveRecentEventPurchase(m_mostRecentPurchaseId, m_mostRecentPurchaseBundle);
			m_mostRecentPurchaseId = null;
			m_mostRecentPurchaseBundle = null;
		}

		EndPurchaseProcessing();

		// Raised after the reset, so listeners already see IsProcessingTransaction as false.
		if (PurchaseFailed != null)
			PurchaseFailed(error);

		// Ensure saving is re-enabled.
		EnableSaving(true);
	}

	// Callback when the purchase has finished processing and is present in the purchase history.
	private void OnPurchaseFinished(Transaction transaction)
	{
	}
    #endregion

    #region Purchasing

    /// <summary>
    /// Every public overload funnels into PurchaseProductWithRewardImpl or
    /// PurchaseProductWithChestImpl.
    /// </summary>
    public void PurchaseProduct(StoreProduct product, string bundleName, PurchaseAnalyticsData analyticsData = default(PurchaseAnalyticsData), bool isDeferred=false)
    {
	    PurchaseProductWithRewardImpl(product, null, bundleName, analyticsData, isDeferred);
    }

	public void PurchaseProduct(StoreProduct product, PurchaseAnalyticsData analyticsData = default(PurchaseAnalyticsData), bool isDeferred=false)
	{
		PurchaseProductWithRewardImpl(product, null, null, analyticsData, isDeferred);
	}

	/// <summary>
	/// Builds analytics data carrying only PreviousUI.
	/// </summary>
	public void PurchaseProductWithReward(StoreProduct product, RewardDefinition reward = null, string bundleName = null, string previousUI = null, bool isDeferred = false)
	{
        PurchaseAnalyticsData purchaseData = new PurchaseAnalyticsData();
        purchaseData.PreviousUI = previousUI;
        PurchaseProductWithRewardImpl(product, reward, bundleName, purchaseData, isDeferred);
    }

	/// <summary>
	/// The checks run in order: connection, IAP restriction, a purchase already in progress, parked
	/// transactions, and a missing Purchasing. Only the first shows a popup; the others return
	/// silently without raising PurchaseFailed.
	/// </summary>
	private void PurchaseProductWithRewardImpl(StoreProduct product, RewardDefinition reward, string bundleName, PurchaseAnalyticsData analyticsData, bool isDeferred = false)
	{
		if (!ManagerCollection.Get<OnlineServiceManager>().IsPCubedConnected())
		{
			StartCoroutine(ShowPCubedErrorPopup());
			return;
		}

		// Check restriction.
		RestrictionsManager restrictionsManager = ManagerCollection.Get<RestrictionsManager>();
		if (!restrictionsManager.Restrictions.EnableIAP)
		{
			return;
		}

		if (m_isProcessingPurchase)
		{
			// Drop this request, we're in the middle of processing a transaction.
			return;
		}

		// New reward purchases are refused while parked transactions wait for
		// FixIncompletedTransactions.
		if (m_pendingTransactions != null && m_pendingTransactions.Count > 0)
		{
			return;
		}

		if (bundleName == null)
		{
			m_bundleName = product.PurchaseInformation.Name;
		}
		else
		{
			m_bundleName = bundleName;
		}

		// The bundle must exist on the product, otherwise nothing happens.
		Store.Purchasing purchasing = product.GetPurchasingByName(m_bundleName);
		if (purchasing == null)
		{
			return;
		}

		// Purchase.
		// Set purchase processing state.
		m_isProcessingPurchase = true;

		// Ensure saving is disabled (to catch any losses due to pre-existing save issues).
		EnableSaving(false);

		// The overlay stays up until EndPurchaseProcessing or the flow hides it.
		ManagerCollection.Get<FullScreenDarkenator>().ShowDarkenator(DarkenatorFlag.PurchaseManager);
		m_purchaseAnalyticsData = analyticsData;

		// The chest field is not set here; it is still null from the last EndPurchaseProcessing.
		m_rewardToProcess = reward;

		if (!isDeferred)
		{
			// Process non deferred purchase.
			bool result = m_store.PurchaseProduct(product, purchasing);

			// Break out if there was a failure.
			if (!result)
			{
				// A store refusal resets the per-purchase fields immediately, and no success event
				// is expected afterwards.
				EndPurchaseProcessing();
				return;
			}
		}
		else
		{
			// The deferred path does not start a new store purchase; it resumes the pending one.
			// The flag set here makes OnPurchaseSucceeded skip parking.
			m_isProcessingDeferredPurchase = true;
			m_store.ContinueAppStorePurchase();
		}
	}

	// Chests
	public void PurchaseProductWithChest(StoreProduct product, Chest chest, string bundleName, string previousUI, bool isDeferred = false)
	{
        // Builds analytics data carrying only PreviousUI.
        PurchaseAnalyticsData analyticsData = new PurchaseAnalyticsData();
        analyticsData.PreviousUI = previousUI;
        PurchaseProductWithChestImpl(product, chest, bundleName, analyticsData, isDeferred);
	}

	public void PurchaseProductWithChest(StoreProduct product, Chest chest, string bundleName, PurchaseAnalyticsData analyticsData = default(PurchaseAnalyticsData), bool isDeferred = false)
	{
		PurchaseProductWithChestImpl(product, chest, bundleName, analyticsData, isDeferred);
	}

	public void PurchaseProductWithChest(StoreProduct product, Chest chest, PurchaseAnalyticsData analyticsData = default(PurchaseAnalyticsData), bool isDeferred = false)
	{
	    PurchaseProductWithChestImpl(product, chest, null, analyticsData, isDeferred);
    }

	/// <summary>
	/// Same gates and purchase steps as the reward path. In addition, offer chests get a
	/// recent-event record that is saved before buying, and a CTA impression is sent.
	/// </summary>
	private void PurchaseProductWithChestImpl(StoreProduct product, Chest chest, string bundleName, PurchaseAnalyticsData analyticsData, bool isDeferred)
	{
		if (!ManagerCollection.Get<OnlineServiceManager>().IsPCubedConnected())
		{
			StartCoroutine(ShowPCubedErrorPopup());
			return;
		}

		// Check restriction.
		RestrictionsManager restrictionsManager = ManagerCollection.Get<RestrictionsManager>();
		if (!restrictionsManager.Restrictions.EnableIAP)
		{
			return;
		}

		if (m_isProcessingPurchase)
		{
			// Drop this request, we're in the middle of processing a transaction.
			return;
		}

		if (bundleName == null)
		{
			m_bundleName = product.PurchaseInformation.Name;
		}
		else
		{
			m_bundleName = bundleName;
		}

		Store.Purchasing purchasing = product.GetPurchasingByName(m_bundleName);
		if (purchasing == null)
		{
            return;
		}

		m_purchaseAnalyticsData = analyticsData;


		m_chestToProcess = chest;
		m_chestToProcess.IsSaveable = false;

		// Update purchase profile if an offer stated the this is a valid state for the chest.
		if (m_chestToProcess != null && m_chestToProcess.Offer != null)
		{
			// Keyed as productId:bundleName, for example "GemPack1" with "default" gives
			// "GemPack1:default". It stores the offer's EventID and the chest definition ID for
			// GetChestFromRecentOffer to read after the store replies.
			AddRecentEventPurchase(product.Identifier, bundleName, m_chestToProcess.Offer, m_chestToProcess.Definition.ID);
			// This forced save runs before EnableSaving(false) below, while profile saving is
			// still enabled.
			SingletonInstance<Profile>.Instance.QueueSave(this);

			// Force save now.
			SingletonInstance<Profile>.Instance.ProcessSaveQueueNow(false, false);
		}

		// Purchase.
		// Set purchase processing state.
		m_isProcessingPurchase = true;

		// Ensure saving is disabled (to catch any losses due to pre-existing save issues).
		EnableSaving(false);

		ManagerCollection.Get<FullScreenDarkenator>().ShowDarkenator(DarkenatorFlag.PurchaseManager);

		// The event id comes from ProductIDToEventID, falling back to the product identifier, and
		// is combined with the resolved bundle name into the impression name.
		if (!string.IsNullOrEmpty(m_purchaseAnalyticsData.PreviousUI))
		{
			// Retrieve the LimitedTimeOfferEvent ID based on the product ID.
			LimitedTimeOfferManager LTOMan = ManagerCollection.Get<LimitedTimeOfferManager>();
			string eventID = null;
			if (!LTOMan.ProductIDToEventID.TryGetValue(product.Identifier, out eventID))
			{
				eventID = product.Identifier;
			}

			string impressionName = LimitedTimeOffer.GetCTAEventImpressionName(eventID, m_bundleName);

			CTAAnalyticGenerator.SendLimitedTimeOfferEvent(m_purchaseAnalyticsData.PreviousUI, impressionName, "Purchase Complete", CTAAnalyticGenerator.CountType.Impression);
		}

		if (!isDeferred)
		{
			// Process non deferred purchase.
			bool result = m_store.PurchaseProduct(product, purchasing);

			// Break out if there was a failure.
			if (!result)
			{
				EndPurchaseProcessing();
				return;
			}
		}
		else
		{
			m_isProcessingDeferredPurchase = true;
			m_store.ContinueAppStorePurchase();
		}
	}

	public bool TryGetProduct(string productID, out StoreProduct product)
	{
		return m_catalogue.TryGetProduct(productID, out product);
	}

	// Store position queueing
	public void SetQueueScoreState(StorePosition position)
	{
		m_queuedScrollPosition = position;
	}

	public void SetQueuePvpScoreState(PVPHubPosition position)
	{
		m_queuedPvpScrollPosition = position;
	}

	// Unity initialization occurs after receipts are in place. Check for Incompleted transactions after loading is completed and force transaction to complete.
	public void FixIncompletedTransactions()
	{
		// Runs only when there is a pending list and the connection is up. The list is copied and
		// cleared before starting, so the purchase gate reopens and any newly parked transactions
		// collect separately.
		if (m_pendingTransactions != null && m_pendingTransactions.Count > 0 && ManagerCollection.Get<OnlineServiceManager>().IsPCubedConnected())
		{
			DKCLog.Log("PurchaseManager::FixIncompletedTransactions | m_pendingTransactions.Count: {0}", m_pendingTransactions.Count);
			List<Transaction> incompletedTransactions = new List<Transaction>(m_pendingTransactions);
			m_pendingTransactions.Clear();
			StartCoroutine(FixIncompletedTransactionsFlow(incompletedTransactions));
		}
	}

	/// <summary>
	/// Replays one transaction at a time from the last index to the first; for example, three
	/// entries run at indices 2, 1, then 0. Each replay raises m_isFixingTransaction and re-enters
	/// OnPurchaseSucceeded.
	/// </summary>
	private IEnumerator FixIncompletedTransactionsFlow(List<Transaction> incompletedTransactions)
	{
		for (int iCompleted = incompletedTransactions.Count - 1; iCompleted >= 0; --iCompleted)
		{
			ManagerCollection.Get<FullScreenDarkenator>().ShowDarkenator(DarkenatorFlag.PurchaseManager);
			m_isFixingTransaction = true;
			var transaction = incompletedTransactions[iCompleted];
			OnPurchaseSucceeded(transaction);
			// WaitUntil re-checks every frame until EndPurchaseProcessing clears the flag for this
			// transaction.
			yield return new WaitUntil(() => { return m_isFixingTransaction == false; });

			// Remove the transaction.
			incompletedTransactions.RemoveAt(iCompleted);

			// Each replay shows and hides its own overlay around the wait.
			ManagerCollection.Get<FullScreenDarkenator>().HideDarkenator(DarkenatorFlag.PurchaseManager);
		}
	}

	// Static utility functions - used to load the reward or chest seamlessly.
	public static bool LoadRewardFromProduct(StoreProduct product, out RewardDefinition reward)
	{
		// Returns false with a null reward when the "reward_id" property is absent or
		// RewardManager cannot find it.
		string rewardID = string.Empty;
		bool hasReward = product.Properties.TryGetValue("reward_id", out rewardID);
		if (!hasReward)
		{
			reward = null;
			return false;
		}

		// Find reward.
		RewardManager rewardManager = ManagerCollection.Get<RewardManager>();
		reward = rewardManager.FindReward(rewardID);
		if (reward == null)
		{
			// Unable to process reward.
			return false;
		}

		// Otherwise, operation completed.
		return true;
	}

	public static bool LoadChestFromProduct(StoreProduct product, out Chest chest)
	{
		// Returns false with a null chest when the "chest_id" property is absent or ChestManager
		// cannot make the chest.
		string chestID = string.Empty;
		bool hasChest = product.Properties.TryGetValue("chest_id", out chestID);
		if (!hasChest)
		{
			chest = null;
			return false;
		}

		// Create a chest from the chestID.
		ChestManager chestManager = ManagerCollection.Get<ChestManager>();
		chest = chestManager.MakeChest(chestID);
		if (chest == null)
		{
			// Unable to process chest.
			return false;
		}

		// Otherwise, operation completed.
		return true;
	}
	#endregion

	#region debug functions
	public void DebugResetPurchaseLadder()
	{
		// Resets the ladder and saves this manager's keys immediately.
		m_discountLadderIndex = 0;
		SaveProfile();
	}
	#endregion

	#region Analytics Methods

	private void SendPurchaseAnalytics(Transaction transaction, PurchaseAnalyticsData purchaseAnalyticsData)
	{
		// The whole body is wrapped in a try block, so an analytics error is logged and never
		// stops the purchase flow.
		try
		{
			// Put the tracking code in here, we need to track the payment separately to the gems.
			if (transaction.Product.Category == "LimitedTimeOfferEvent")
			{
				LimitedTimeOfferManager ltoManager = ManagerCollection.Get<LimitedTimeOfferManager>();
				string eventId = null;
				string eventMessageId = null;
				// An unmapped limited-time-offer product uses its own identifier as the event id
				// and leaves eventMessageId null.
				if (!ltoManager.ProductIDToEventID.TryGetValue(transaction.Product.Identifier, out eventId))
				{
					eventId = transaction.Product.Identifier;
					DKCLog.Error("Missing event for LTO product " + transaction.Product.Identifier);
				}
				else
				{
					var eventInboxMessage = default(IInboxMessage);
					if (ltoManager.EventIDToInboxMessages.TryGetValue(eventId, out eventInboxMessage))
					{
						var eventExpiryDate = eventInboxMessage.ExpiryDate;
						// The message id is the event id, a semicolon, then the expiry as a
						// two-digit year, month and day.
						eventMessageId = eventId + ";" + eventExpiryDate.ToString("yyMMdd");
					}
					else
					{
						DKCLog.Error("Missing event inbox message for " + eventId);
					}
				}

				string category = null;

				// There can be multiple bundles in an LTO, we need to track which one was purchased.
				if (eventMessageId != null)
				{
					// With a PurchaseCount of 1 or less, the category comes from the bundle's
					// position in ProductPurchasing compared with the base tier. For example, with
					// base tier 1, index 1 gives Base, index 2 gives Upsell, and index 0 or a
					// missing bundle leaves the category null. Larger counts give Repeat.
					if (transaction.Product.PurchaseCount <= 1)
					{
						// First time purchasing this item.
						int baseBundleTier = ltoManager.GetBaseBundleTier(transaction.Product);

						// Loop through purchases in the sorted array to determine purchase tier/index.
						int tierIndex = -1;
						for (int i = 0, len = transaction.Product.ProductPurchasing.Count; i < len; ++i)
						{
							if (transaction.Product.ProductPurchasing[i].Name == transaction.BundleName)
							{
								tierIndex = i;
								break;
							}
						}

						if (baseBundleTier == -1 || tierIndex == baseBundleTier)
						{
							category = "Base";
						}
						else if (tierIndex > baseBundleTier)
						{
							category = "Upsell";
						}
					}
					else
					{
						category = "Repeat";
					}
				}

				string subCategory = null;
				// The subCategory is always null for limited-time-offer purchases.
				Tracking.TrackPurchaseAnalytics(transaction, eventMessageId, category, subCategory);

				// Track CTA analytics.
				if (!string.IsNullOrEmpty(purchaseAnalyticsData.PreviousUI))
				{
					string impressionName = LimitedTimeOffer.GetCTAEventImpressionName(eventId, transaction.BundleName);
					CTAAnalyticGenerator.SendLimitedTimeOfferEvent(purchaseAnalyticsData.PreviousUI, impressionName, "Purchase Complete", CTAAnalyticGenerator.CountType.Conversion);
				}
			}
			else
			{
				// Track CTA analytics.
				if (!string.IsNullOrEmpty(purchaseAnalyticsData.ImpressionName))
					CTAAnalyticGenerator.GenerateCTAAnalyticEvent(purchaseAnalyticsData.ImpressionName, CTAAnalyticGenerator.CountType.Conversion, purchaseAnalyticsData.Category, purchaseAnalyticsData.SubCategory);

				// Non-offer purchases always track category Base with no chest id.
				string chestId = null;
				string category = "Base";

				string subCategory = null;
				// The stored state was just refreshed by UpdateSubscription when verification ran.
				// Without verification, a subscription with no stored entry is tracked as
				// FirstTimeSubscription.
				if (transaction.Product.Subscription)
				{
					SubscriptionPurchaseType purchaseState = GetSubscriptionPurchaseState(transaction.Product.Identifier);
					if (purchaseState == SubscriptionPurchaseType.None)
					{
						DKCLog.Error("Missing subscription purchase state for " + transaction.Product.Identifier + ". Defaulting to FirstTimeSubscription.");
						purchaseState = SubscriptionPurchaseType.FirstTimeSubscription;
					}

					subCategory = purchaseState.ToString();
					DKCLog.Debug(string.Format("Tracking subscription purchase for {0}: {1}", transaction.Product.Identifier, subCategory));
				}

				// Track analytics for this transaction.
				Tracking.TrackPurchaseAnalytics(transaction, chestId, category, subCategory);
			}
		}
		catch (Exception error)
		{
			Debug.LogException(error);
		}
	}

	/// <summary>
	/// Linear search that returns the first matching entry's type, or None when the product has no
	/// entry.
	/// </summary>
	private SubscriptionPurchaseType GetSubscriptionPurchaseState(string productID)
	{
		SubscriptionPurchaseType getType = SubscriptionPurchaseType.None;

		for (int i = 0; i < m_subscriptionPurchaseStates.Count; ++i)
		{
			var state = m_subscriptionPurchaseStates[i];
			if (state.ProductID == productID)
			{
				getType = m_subscriptionPurchaseStates[i].Type;
				break;
			}
		}

		return getType;
	}

	/// <summary>
	/// The struct is a value type, so the entry is removed, updated as a copy and appended again.
	/// The debug log shows None as the previous type when there was no entry.
	/// </summary>
	private void SetSubscriptionPurchaseState(string productID, SubscriptionPurchaseType value)
	{
		// Remove the current state.
		SubscriptionPurchaseState subscriptionPurchaseState = default(SubscriptionPurchaseState);

		for (int i = 0; i < m_subscriptionPurchaseStates.Count; ++i)
		{
			var state = m_subscriptionPurchaseStates[i];
			if (state.ProductID == productID)
			{
				subscriptionPurchaseState = m_subscriptionPurchaseStates[i];
				m_subscriptionPurchaseStates.RemoveAt(i);
				break;
			}
		}

		DKCLog.Debug(string.Format("Setting subscription purchase state for {0}: {1} -> {2}", productID, subscriptionPurchaseState.Type, value));

		// Add the new state.
		subscriptionPurchaseState.ProductID = productID;
		subscriptionPurchaseState.Type = value;
		m_subscriptionPurchaseStates.Add(subscriptionPurchaseState);
	}

	private void EnableSaving(bool enable)
	{
		// Toggles profile saving globally, not just for this manager.
		SingletonInstance<Profile>.Instance.IsEnabled = enable;
	}

	/// <summary>
	/// Android receipts are parsed as JSON into a nested dictionary under "receipt"; if the JSON is
	/// not an object, that entry is null but the outer dictionary still exists. iOS receipts are
	/// stored as the raw string. Every other platform gets null.
	/// </summary>
	private Dictionary<string, object> GetReceiptDataFromPlatformReceipt(string receipt)
	{
		Dictionary<string, object> receiptData = null;
		if (Application.platform == RuntimePlatform.Android)
		{
			// Android.
			// Construct dictionary object out of receipt data.

			receiptData = new Dictionary<string, object>();
			var receiptDictionary = Json.Deserialize(receipt) as Dictionary<string, object>;
			receiptData["receipt"] = receiptDictionary;
		}
		else if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			// iOS.
			receiptData = new Dictionary<string, object>();
			receiptData["receipt"] = receipt;
		}

		return receiptData;
	}

	private void AddRecentEventPurchase(string productId, string bundleName, LimitedTimeOffer offer, string chestId)
	{
		// If there's already a purchase in there like this its an error, for example if there's a GemPackBundle but its for
		// a different event we skip the chest tracking, as we just want to track the gem tracking
		string identifier = CreateRecentEventPurchaseKey(productId, bundleName);
		if (m_recentEventPurchases.ContainsKey(identifier))
		{
			// A duplicate key is logged and reported to Crashlytics but then overwritten, so the
			// newest offer wins.
			string error = string.Format("You shouldn't be able to purchase this again: {0}. It has already been purchased. The existing product is tied to: {1}", identifier, offer.EventID);
			DKCLog.Error(error);

			// Log on crashlytics and fabric.
			Crashlytics.RecordCustomException("PurchaseDuplicateProductException", error, new StackTrace());

		}

		m_recentEventPurchases[identifier] = new RecentEventPurchase(offer.EventID, chestId);

		// Remembered so that a store failure can remove this record.
		m_mostRecentPurchaseId = productId;
		m_mostRecentPurchaseBundle = bundleName;
	}

	private void RemoveRecentEventPurchase(string productId, string bundleName)
	{
		// Does nothing when no record exists.
		string removeKey = CreateRecentEventPurchaseKey(productId, bundleName);
		if (m_recentEventPurchases.ContainsKey(removeKey))
		{
			m_recentEventPurchases.Remove(removeKey);
		}
	}

	private RecentEventPurchase GetRecentEventPurchase(string productId, string bundleName)
	{
		string removeKey = CreateRecentEventPurchaseKey(productId, bundleName);
		// Returns null when there is no record for this product and bundle.
		if (m_recentEventPurchases.ContainsKey(removeKey))
		{
			return m_recentEventPurchases[removeKey];
		}

		return null;
	}

	private string GetChestIdFromRecentEventPurchase(string productId, string bundleName)
	{
		// Returns an empty string, not null, when there is no record.
		string removeKey = CreateRecentEventPurchaseKey(productId, bundleName);
		if (m_recentEventPurchases.ContainsKey(removeKey))
		{
			return m_recentEventPurchases[removeKey].ChestId;
		}

		return string.Empty;
	}

	private string CreateRecentEventPurchaseKey(string productId, string bundleName)
	{
		// A null bundle name formats as empty, so "GemPack1" with no bundle gives "GemPack1:".
		string key = string.Format("{0}:{1}", productId, bundleName);
		return key;
	}
    #endregion

    #region UI

    private IEnumerator ShowPCubedErrorPopup()
    {
        // Shown only when a purchase is requested without a connection.
        yield return StartCoroutine(ShowErrorPopup("ERROR_PURCHASING_TITLE", "ERROR_SERVER_DOWN_NO_PURCHASING"));
    }

    private IEnumerator ShowVerificationErrorPopup()
    {
        yield return StartCoroutine(ShowErrorPopup("ERROR_PURCHASING_TITLE", "ERROR_RECEIPT_VERIFICATION_FAILED"));
    }

    private IEnumerator ShowErrorPopup(string titleKey, string messageKey)
    {
        // If the error popup cannot be found, the coroutine ends without waiting.
        SceneTransitionManager sceneManager = ManagerCollection.Get<SceneTransitionManager>();
        yield return StartCoroutine(sceneManager.LoadPopupAysnc(PopupType.ErrorMessage));
        GenericErrorPopup popup = sceneManager.GetCurrentPopup<GenericErrorPopup>();
        if (popup != null)
        {
            popup.Populate(titleKey, messageKey, GenericErrorPopup.Options.Continue);

            yield return popup.WaitForClose();
        }
    }

    #endregion

    #region Loading/Saving
    // IDataLoadable implementation.
    // Load in the GemToGoldDatabase.
    public void LoadData(IDataLoader loader)
	{
		// Fills m_gemToGoldDatabase, which the GemToGoldDatabase property exposes.
		loader.Load("Data/GemToGoldDatabase", ref m_gemToGoldDatabase);
	}

	/// <summary>
	/// Uses the runtime type name, so a subclass would report its own name.
	/// </summary>
	public string Id { get { return this.GetType().Name; } }

	/// <summary>
	/// Each block is cleared and fully rewritten in bulk, so removed entries do not linger. Recent
	/// purchases are stored per key and subscription states per list item, each serialised to JSON
	/// with JsonUtility.
	/// </summary>
	public void SaveProfile()
	{
		var purchaseData = KeyValueStorage.GrabDictionary(PURCHASE_PROFILE_KEY);
		purchaseData.BulkClear();
		purchaseData.BulkSet("LadderIndex", (Value)m_discountLadderIndex);
		purchaseData.FinishBulk();

		var recentEventPurchaseData = KeyValueStorage.GrabDictionary(RECENT_EVENT_PURCHASE_PROFILE_KEY);
		recentEventPurchaseData.BulkClear();
		foreach (var kv in m_recentEventPurchases)
		{
			recentEventPurchaseData.BulkSet(kv.Key, (Value)JsonUtility.ToJson(kv.Value, false));
		}
		recentEventPurchaseData.FinishBulk();

		var subState = KeyValueStorage.GrabList(SUBSCRIPTION_STATES_PROFILE_KEY);
		subState.BulkClear();
		for (int i = 0; i < m_subscriptionPurchaseStates.Count; ++i)
		{
			subState.BulkAdd((Value)JsonUtility.ToJson(m_subscriptionPurchaseStates[i], false));
		}
		subState.FinishBulk();
	}

	/// <summary>
	/// Each collection is cleared before reloading, so repeated loads do not duplicate entries. A
	/// missing ladder key falls back to 0.
	/// </summary>
	public void LoadProfile()
	{
		DictionaryValue profileStorage;
		if (KeyValueStorage.TryGetKeyValue(PURCHASE_PROFILE_KEY, out profileStorage))
		{
			m_discountLadderIndex = profileStorage.Get<int>("LadderIndex", 0);
		}
		else
		{
			m_discountLadderIndex = 0;
		}

		m_recentEventPurchases.Clear();
		if (KeyValueStorage.TryGetKeyValue(RECENT_EVENT_PURCHASE_PROFILE_KEY, out profileStorage))
		{
			foreach (KeyValuePair<string, Value> kv in (IEnumerable<KeyValuePair<string, Value>>)profileStorage)
			{
				// Keys come from a stored dictionary, so they are unique, and Add does not meet a
				// duplicate.
				m_recentEventPurchases.Add(kv.Key, JsonUtility.FromJson<RecentEventPurchase>((string)kv.Value));
			}
		}

		m_subscriptionPurchaseStates.Clear();
		ListValue subState;
		if (KeyValueStorage.TryGetKeyValue(SUBSCRIPTION_STATES_PROFILE_KEY, out subState))
		{
			for (int i = 0; i < subState.Count; ++i)
			{
				var s = JsonUtility.FromJson<SubscriptionPurchaseState>((string)subState[i]);
				// Entries without a ProductID are skipped, so the list only holds states tied to a
				// product.
				if (!string.IsNullOrEmpty(s.ProductID))
				{
					m_subscriptionPurchaseStates.Add(s);
				}
			}
		}
	}

	public void PostLoadProfile()
    {
    }

	/// <summary>
	/// The private fields carry SerializeField so JsonUtility includes them when saving and
	/// loading.
	/// </summary>
	[Serializable]
	public class RecentEventPurchase
	{
		[SerializeField] private string m_eventId;
		[SerializeField] private string m_chestId;

		public RecentEventPurchase(string eventId, string chestId)
		{
			m_eventId = eventId;
			m_chestId = chestId;
		}

		public string EventId { get { return m_eventId; } }
		public string ChestId { get { return m_chestId; } }

		public override string ToString()
		{
			return string.Format("{0} {1}", m_eventId, m_chestId);
		}
	}

	/// <summary>
	/// A value type, which is why SetSubscriptionPurchaseState replaces entries rather than editing
	/// them in the list.
	/// </summary>
	private struct SubscriptionPurchaseState
	{
		public string ProductID;
		public SubscriptionPurchaseType Type;
	}
    #endregion
}
