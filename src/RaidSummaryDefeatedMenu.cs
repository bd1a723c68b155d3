/*
 * Defeat tab: runs the shared summary fill, then shows the result's lost currency as a negative
 * amount after a soft-currency image tag.
 */
using MelriLor.Core;
using MelriLor.UI;
using UnityEngine;

public class RaidSummaryDefeatedMenu : RaidSummaryTab {
	[SerializeField, Header("Defeat")]
	private SmartText m_listGoldAmount;


	public override void Populate(RaidSummaryScreen.Result result, Chest chest) {
		base.Populate(result, chest);
		
		double lostCurrency = result.CurrencyLost;
		m_listGoldAmount.SetText("-<img=soft/>" + lostCurrency.CurrencyToString(2));
	}
}
