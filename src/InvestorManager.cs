/*
 * Merges two purchase sources, the "InvestmentScheme" subscription and the "MonthlyInvestmentPlan"
 * card, into one investor flag. Between Initialise and Shutdown it listens to both managers'
 * change events. Whenever an event carries a matching ID, it raises StatusChanged with the
 * combined value. After a profile load it derives the card flag again from the card's remaining
 * daily rewards.
 */
using UnityEngine;
using Clicker.Core;
using System;
using MelriLor.Core;
using MelriLor.Store;
using MelriLor.PCubed;

public class InvestorManager : MonoBehaviour, IInitialised, IProfileDelegate
{
	public const string SubscriptionID = "InvestmentScheme";
	public const string MonthlyCardID = "MonthlyInvestmentPlan";

	private bool m_active = false;
	private bool m_cardActive = false;

	/// <summary>
	/// Starts as an empty lambda, so it can be invoked without a null check.
	/// </summary>
	public System.Action<bool> StatusChanged = (a) => { };

	public bool IsInvestor{ get{ return m_active || m_cardActive; } }

	public void Initialise()
    {
		ManagerCollection.Get<SubscriptionManager>().SubscriptionChanged += HandleSubscriptionChanged;
		ManagerCollection.Get<MonthlyCardManager>().CardChanged += HandleMonthlyCardChanged;
    }
	public void Shutdown() {
		ManagerCollection.Get<SubscriptionManager>().SubscriptionChanged -= HandleSubscriptionChanged;
		ManagerCollection.Get<MonthlyCardManager>().CardChanged -= HandleMonthlyCardChanged;
	}

	void HandleSubscriptionChanged (string ID, bool subscribed) {
		// Events for any other subscription ID are ignored.
		if (ID == SubscriptionID) {
			m_active = subscribed;
			DKCLog.Debug( string.Format("InvestorManager: {0} active = {1}", SubscriptionID, subscribed) );
			StatusChanged(IsInvestor);
		}
	}

	void HandleMonthlyCardChanged (string ID, bool active) {
		if (ID == MonthlyCardID) {
			m_cardActive = active;
			DKCLog.Debug( string.Format("InvestorManager: {0} active = {1}", MonthlyCardID, active) );
			StatusChanged(IsInvestor);
		}
	}

	// IProfileDelegate implementation
	public string Id{ get { return this.GetType().Name; } }
	/// <summary>
	/// Neither flag is persisted; both are rebuilt from events and from PostLoadProfile.
	/// </summary>
	public void SaveProfile() { }
	public void LoadProfile() { }
	public void PostLoadProfile() {
		var card = ManagerCollection.Get<MonthlyCardManager>().GetMonthlyCard(MonthlyCardID); 
		if (card != null) {
			// The card counts as active while daily rewards remain; with no card, the flag is left
			// unchanged.
			HandleMonthlyCardChanged( MonthlyCardID, card.DailyRewardsRemaining>0 );
		}
	}
}
