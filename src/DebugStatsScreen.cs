/*
 * Shows read-only lifetime counters from the LifetimeStats singleton in a debug menu tab. Awake
 * caches the singleton, and every enable redraws the tab. Populate writes each stat into its
 * serialized text field and builds two parallel strings for the per-rarity room upgrade maxima.
 * The purchases button toggles a list of rows, cloned from a template and reused across toggles,
 * with one row for each recorded purchase. Clearing the purchase history also recomputes the
 * average, queues a save and redraws the tab.
 */
using System;
using System.Collections.Generic;
using Clicker.Core;
using MelriLor.Core;
using MelriLor.UI;
using UnityEngine;
using UnityEngine.UI;

public class DebugStatsScreen : DebugMenuTab
{
	[SerializeField]
	private Text m_prestigesText;

	[SerializeField]
	private Text m_roomUpgradesText;

	[SerializeField]
	private Text m_auditsCompeltedText;

	[SerializeField]
	private Text m_DefenderUpgradesText;

	[SerializeField]
	private SmartText m_softText;

	[SerializeField]
	private SmartText m_premiumText;

	[SerializeField]
	private SmartText m_prestigeText;

	[SerializeField]
	private SmartText m_raidKeysText;

	[SerializeField]
	private Text m_totalActionsText;

	[SerializeField]
	private Text m_ivisCompletedText;

	[SerializeField]
	private Text m_highestEnvironmentText;

	[SerializeField]
	private Text m_highestRoomText;

	[SerializeField]
	private Text m_pvpsWonText;

	[SerializeField]
	private Text m_auditsWonText;

	[SerializeField]
	private Text m_highestPVPTierText;

	[SerializeField]
	private Text m_highestPVPRankText;

	[SerializeField]
	private Text m_totalSecondsText;

	[SerializeField]
	private Text m_totalBackSecondsText;

	[SerializeField]
	private Text m_maxRoomUpgradesLabel;

	[SerializeField]
	private Text m_maxRoomUpgradesText;

	[SerializeField]
	private Text m_gemPackLadderIndexText;

	[SerializeField]
	private Text m_totalPurchasesText;

	[SerializeField]
	private Text m_averageSpendingText;

	[SerializeField]
	private UberButton m_showPurchasesButton;

	[SerializeField]
	private GameObject m_purchasesToShowContainer;

	[SerializeField]
	private GameObject m_purchasingRowTemplate;

	/// <summary>
	/// Set in Awake and read by Populate, so Awake has to run before the tab is first enabled.
	/// </summary>
	private LifetimeStats m_lifetimeStats;

	public override void Awake()
	{
		base.Awake();
		m_lifetimeStats = SingletonInstance<LifetimeStats>.Instance;
	}

	/// <summary>
	/// Redrawing on every enable means values that changed while the tab was hidden are current
	/// when it opens.
	/// </summary>
	private void OnEnable()
	{
		Populate();
	}

	private void Populate()
	{
		m_prestigesText.text = m_lifetimeStats.LifetimePrestiges.ToString();
		m_roomUpgradesText.text = m_lifetimeStats.LifetimeRoomUpgrades.ToString();
		m_auditsCompeltedText.text = m_lifetimeStats.LifetimePVERaidsCompleted.ToString();
		m_DefenderUpgradesText.text = m_lifetimeStats.LifetimeDefenderUpgrades.ToString();
		m_softText.text = m_lifetimeStats.LifetimeSoftCurrency.CurrencyToString();
		m_premiumText.text = m_lifetimeStats.LifetimePremiumCurrency.CurrencyToString();
		m_prestigeText.text = m_lifetimeStats.LifetimePrestigeCurrency.CurrencyToString();
		m_raidKeysText.text = m_lifetimeStats.LifetimeRaidKeyCurrency.CurrencyToString();
		m_totalActionsText.text = m_lifetimeStats.LifetimeActions.ToString();
		m_ivisCompletedText.text = m_lifetimeStats.LifetimeIVICompletions.ToString();
		m_highestEnvironmentText.text = m_lifetimeStats.HighestOwnedEnvironment.ToString();
		m_highestRoomText.text = m_lifetimeStats.HighestRoomIndex.ToString();
		m_pvpsWonText.text = m_lifetimeStats.TotalPVPRaidsWon.ToString();
		m_auditsWonText.text = m_lifetimeStats.TotalAuditRaidsWon.ToString();
		m_highestPVPTierText.text = m_lifetimeStats.LifetimeHighestOnlineTier.ToString();
		m_highestPVPRankText.text = m_lifetimeStats.LifetimeHighestOnlineRank.ToString();
		// The label shows the formatted duration on the first line and the truncated raw seconds
		// on the second.
		double num = MathsUtils.Truncate(m_lifetimeStats.TotalSeconds, 1);
		m_totalSecondsText.text = $"{num.TimeToString(0)}\n{num}";
		double num2 = MathsUtils.Truncate(m_lifetimeStats.TotalSecondsTravelledBackwards, 1);
		m_totalBackSecondsText.text = $"{num2.TimeToString(0)}\n{num2}";
		m_gemPackLadderIndexText.text = ManagerCollection.Get<PurchaseManager>().DiscoutLadderIndex.ToString();
		m_totalPurchasesText.text = m_lifetimeStats.LifetimePurchases.ToString();
		m_averageSpendingText.text = MathsUtils.Truncate(m_lifetimeStats.LifetimePurchaseStats.AverageSpendings, 2).ToString();
		// Label and value strings are built in step, one line per rarity entry, so two
		// side-by-side Text fields line up row by row. For example, two entries give two label
		// lines and two value lines. An empty MaxRoomUpgrades leaves both fields blank.
		string text = string.Empty;
		string text2 = string.Empty;
		foreach (KeyValuePair<CurrencyGeneratorRarity, uint> maxRoomUpgrade in m_lifetimeStats.MaxRoomUpgrades)
		{
			text += $"Max {maxRoomUpgrade.Key.ToString()} Upgraded Rooms:\n";
			text2 = text2 + $"{maxRoomUpgrade.Value.ToString()}\n";
		}
		m_maxRoomUpgradesLabel.text = text;
		m_maxRoomUpgradesText.text = text2;
	}

	/// <summary>
	/// The button's CTA state doubles as the shown or hidden flag. Toggling it off hides the
	/// container and returns without touching the rows.
	/// </summary>
	public void ShowPurchasesButtonPressed()
	{
		m_showPurchasesButton.ToggleCTA();
		if (!m_showPurchasesButton.IsCTA)
		{
			m_purchasesToShowContainer.Hide();
			return;
		}
		List<PurchaseStats.PurchaseInfo> purchases = m_lifetimeStats.LifetimePurchaseStats.Purchases;
		// This loop only adds rows until there are at least as many children as purchases. For
		// example, 5 purchases with 3 existing children instantiates 2 more clones.
		while (purchases.Count > m_purchasesToShowContainer.transform.childCount)
		{
			UnityEngine.Object.Instantiate(m_purchasingRowTemplate, m_purchasesToShowContainer.transform);
		}
		for (int i = 0; i < purchases.Count; i++)
		{
			PurchaseStats.PurchaseInfo purchaseInfo = purchases[i];
			Transform transform = m_purchasesToShowContainer.transform.GetChild(i);
			transform.gameObject.Show();
			// Fields are found by exact child name anywhere under the row. If the template lacks
			// one of these names, FindDeepChild returns null and the GetComponent call throws.
			FindDeepChild(transform, "ProductNameText").GetComponent<Text>().SetText(purchaseInfo.Identifier);
			FindDeepChild(transform, "BundleNameText").GetComponent<Text>().SetText(purchaseInfo.PurchasingName);
			FindDeepChild(transform, "CostText").GetComponent<Text>().SetText(purchaseInfo.PurchaseCost.ToString());
			FindDeepChild(transform, "PurchaseCountText").GetComponent<Text>().SetText(purchaseInfo.PurchaseCount.ToString());
			string text = string.Empty;
			// This loop reads PurchaseCount entries from PurchasedTimeStamps, each shown in local
			// time as date @ time on its own line.
			for (int j = 0; j < purchaseInfo.PurchaseCount; j++)
			{
				DateTime dateTime = purchaseInfo.PurchasedTimeStamps[j].ToDateTime();
				string text2 = $"{dateTime.ToLocalTime().ToShortDateString()} @ {dateTime.ToLocalTime().ToShortTimeString()}";
				text = text + text2 + "\n";
			}
			FindDeepChild(transform, "PurchaseTimesText").GetComponent<Text>().SetText(text);
		}
		m_purchasesToShowContainer.Show();
	}

	/// <summary>
	/// Searches depth-first. It checks the direct children by name first, then recurses into each
	/// child in order, and returns the first match, or null when no object at any depth has the
	/// name.
	/// </summary>
	public Transform FindDeepChild(Transform aParent, string aName)
	{
		Transform transform = aParent.Find(aName);
		if (transform != null)
		{
			return transform;
		}
		foreach (Transform item in aParent)
		{
			transform = FindDeepChild(item, aName);
			if (transform != null)
			{
				return transform;
			}
		}
		return null;
	}

	/// <summary>
	/// Clears through the debug hook, the purchase list and the average, then queues a save of the
	/// purchase stats and redraws the totals.
	/// </summary>
	public void _OnClearPurchaseHistory()
	{
		PurchaseStats lifetimePurchaseStats = SingletonInstance<LifetimeStats>.Instance.LifetimePurchaseStats;
		SingletonInstance<LifetimeStats>.Instance.DEBUG_ClearPurchases();
		lifetimePurchaseStats.Purchases.Clear();
		lifetimePurchaseStats.RefreshAverageSpendings();
		SingletonInstance<Profile>.Instance.QueueSave(SingletonInstance<LifetimeStats>.Instance.LifetimePurchaseStats);
		Populate();
	}

	public override void SaveProfile()
	{
	}

	public override void LoadProfile()
	{
	}
}
