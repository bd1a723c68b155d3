/*
 * Victory tab: after the shared summary fill, shows the prestige earned and any chest won. The
 * chest sprite comes from the ChestManager visuals for the chest type, and only the text container
 * for that type stays visible.
 */
using MelriLor.Core;
using MelriLor.UI;
using UnityEngine;
using UnityEngine.UI;

public class RaidSummaryVictoryMenu : RaidSummaryTab {
	[SerializeField, Header("Victory")]
	private GameObject m_prestigeParent;
	[SerializeField]
	private SmartText m_prestigeGainedText;
	[SerializeField]
	private GameObject m_chestParent;
	[SerializeField]
	private Image m_chestImage;
	[SerializeField]
	private GameObject[] m_chestTextContainers;

	public override void Populate(RaidSummaryScreen.Result result, Chest chest) {
		base.Populate(result, chest);

		if(chest != null) {
			m_chestImage.sprite = ManagerCollection.Get<ChestManager>().Visuals.GetClosedSpriteForChestType(chest.Definition.Type);
		}

		double prestigeEarned = ManagerCollection.Get<PrestigeManager>().GetLastRaidPrestigeEarnAmount();

		// Amounts below 1 hide the prestige block, though its text is still written.
		if(prestigeEarned < 1) {
			m_prestigeParent.Hide();
		}
		else {
			m_prestigeParent.Show();
		}

		m_prestigeGainedText.SetText("<img=prestige/> " + prestigeEarned.CurrencyToString(0, true));

		if(chest != null) {
			if(chest.Definition.Type == ChestType.Null) {
				m_chestParent.SetActive(false);
			}
			else {
				m_chestParent.SetActive(true);

				for(int i = 0; i < m_chestTextContainers.Length; i++) {
					// The container index is the chest type value minus one; for example, type 2
					// shows container 1 and hides the rest.
					if(i == ((int) chest.Definition.Type - 1)) {
						m_chestTextContainers[i].Show();
					}
					else {
						m_chestTextContainers[i].Hide();
					}
				}
				
			}
		}
		else {
			m_chestParent.SetActive(false);
		}
	}
}
