/*
 * Shows the energy bonus as "+N" and pays it out on collect. The back press also collects, so
 * dismissing the popup still grants the bonus.
 */
using UnityEngine;
using UnityEngine.UI;

public class EnergyBonusPopup : Popup
{
	[SerializeField]
	private Text m_quantityText;

	protected override void Awake()
	{
		base.Awake();
		m_quantityText.SetText("+" + ManagerCollection.Get<EnergyManager>().KeysBonus);
	}

	public void _CollectButtonPressed()
	{
		CollectBonusKeys();
	}

	private void CollectBonusKeys()
	{
		EnergyManager energyManager = ManagerCollection.Get<EnergyManager>();
		LeaderboardEventManager leaderboardEventManager = ManagerCollection.Get<LeaderboardEventManager>();
		int keysBonus = energyManager.KeysBonus;
		// The same KeysBonus value goes into the attack star wallet, tagged with the energy bonus
		// context and current event ID, and into player XP.
		ManagerCollection.Get<StarManager>().AttackStarWallet.Add(keysBonus, EconomyTracking.Context.Energy_Bonus, leaderboardEventManager.CurrentEventID.ToString());
		ManagerCollection.Get<PlayerLevel>().AddXP(keysBonus);
		energyManager.MarkBonusAsCollected();
		Close();
	}

	public override bool BackPressed()
	{
		CollectBonusKeys();
		return true;
	}
}
