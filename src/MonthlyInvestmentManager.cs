/*
 * Decides when two monthly-card upsells may show: a days-left reminder while 1 to 6 daily rewards
 * remain, and an expiry prompt once none remain. Both ready flags are saved to key-value storage
 * and restored on load. The card reference itself is not saved; it is fetched again after load and
 * on each CardChanged event for this ID. Public setters let other code change the flags directly.
 */
using UnityEngine;
using Clicker.Core;
using MelriLor.Core;
using MelriLor.Store;
using MelriLor.PCubed;

public class MonthlyInvestmentManager : MonoBehaviour, IInitialised, IProfileDelegate
{
	public const string MonthlyCardID = "MonthlyInvestmentPlan";

	private bool m_daysLeftUpsellReady = false;
	private bool m_expireUpsellReady = false;
	public bool DaysLeftUpsellReady { get{ return m_daysLeftUpsellReady; } set{ m_daysLeftUpsellReady = value; } }
	public bool ExpireUpsellReady { get{ return m_expireUpsellReady; } set{ m_expireUpsellReady = value; } }
	/// <summary>
	/// Reads 0 when no card is held, so the expiry check then depends only on its flag.
	/// </summary>
	public int DailyRewardsRemaining { get{ if (m_card != null) { return m_card.DailyRewardsRemaining; } return 0; } }

	private MonthlyCard m_card;

	public void Initialise() {
		ManagerCollection.Get<MonthlyCardManager>().CardChanged += HandleCardChanged;
	}
	public void Shutdown() {
		ManagerCollection.Get<MonthlyCardManager>().CardChanged -= HandleCardChanged;
	}

	public void HandleCardChanged (string ID, bool active) {
		if (ID == MonthlyCardID) {
			// On deactivation the card is dropped, which makes DailyRewardsRemaining read 0.
			m_card = active ? ManagerCollection.Get<MonthlyCardManager>().GetMonthlyCard(MonthlyCardID) : null;
			if (active) {
				m_daysLeftUpsellReady = true;
				m_expireUpsellReady = true;
			}
			else {
				// The expiry flag is kept here, so once the card ends with 0 rewards the expiry
				// prompt can still show.
				m_daysLeftUpsellReady = false;
			}
		}
	}

	public bool CanShowExpireUpsell(){ return m_expireUpsellReady && 0 == DailyRewardsRemaining; }
	/// <summary>
	/// 6 remaining gives true; 7 or 0 gives false.
	/// </summary>
	public bool CanShowDaysLeftUpsell(){ return m_daysLeftUpsellReady && 0 < DailyRewardsRemaining && DailyRewardsRemaining < 7; }

	const string MonthlyInvestmentManagerDaysLeftUpsellIsReadyKey = "MonthlyInvestmentManager.DaysLeftUpsellIsReady";
	const string MonthlyInvestmentManagerExpireUpsellIsReadyKey = "MonthlyInvestmentManager.ExpireUpsellIsReady";

	// IProfileDelegate implementation
	public string Id{ get { return this.GetType().Name; } }
	public void SaveProfile()
	{
		MelriLor.Core.Storage.KeyValueStorage.SetValue(MonthlyInvestmentManagerDaysLeftUpsellIsReadyKey, m_daysLeftUpsellReady);
		MelriLor.Core.Storage.KeyValueStorage.SetValue(MonthlyInvestmentManagerExpireUpsellIsReadyKey, m_expireUpsellReady);
	}
	public void LoadProfile()
	{
		m_daysLeftUpsellReady = MelriLor.Core.Storage.KeyValueStorage.GetValue(MonthlyInvestmentManagerDaysLeftUpsellIsReadyKey, false);
		m_expireUpsellReady = MelriLor.Core.Storage.KeyValueStorage.GetValue(MonthlyInvestmentManagerExpireUpsellIsReadyKey, false);
	}
	public void PostLoadProfile()
	{
		// Only the card is refreshed here; the flags read in LoadProfile stay as they were.
		m_card = ManagerCollection.Get<MonthlyCardManager>().GetMonthlyCard(MonthlyCardID);
	}
}
