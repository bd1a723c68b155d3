/*
 * Detail panel for a raider Character in the selection list: Populate fills the frame, status,
 * health, stats, skills and rarity displays from m_item, then sets the assign button from the
 * raider picker's state.
 */
using MelriLor.Core;
using UnityEngine;

public class RaiderSelectStats : ASelectStats<Character> {
	[SerializeField]
	private MonsterFrameDisplay m_frameDisplay;
	[SerializeField]
	public MonsterStatus m_statusDisplay;
	[SerializeField]
	private MonsterStatsDisplay m_statsDisplay;
	[SerializeField]
	private MonsterSkillsDisplay m_skillsDisplay;
	[SerializeField]
	private MonsterHealthDisplay m_healthDisplay;


	public override Rarity ItemRarity {
		get {
			return m_item.Definition.Rarity;
		}
	}

	public override void Populate() {
		base.Populate();

		m_frameDisplay.SetDefender(m_item, -1);

		m_statusDisplay.SetDefender(m_item as Defender);

		m_healthDisplay.SetDefender(m_item, false);

		m_statsDisplay.SetDefender(m_item as Defender, Character.DungeonOfInterest.Enemy);

		m_skillsDisplay.SetDefender(m_item as Defender);

		m_monsterRarity.SetRarity(m_item.Definition.Rarity);

		// Check if we need to remove from raiders or add to the raiders list.
		if (m_raiderPicker.IsThisCharacterPicked(m_item)) {
			m_assignButton.SetState(DKCButton.ButtonStates.Normal);
			m_assignButton.SetLocalisedText("PVP_REMOVE");
		}
		else if (m_raiderPicker.isPickedListFull()) {
			m_assignButton.SetState(DKCButton.ButtonStates.Disabled);
			m_assignButton.SetLocalisedText("PVP_CHOOSE");
		}
		else {
			m_assignButton.SetState(DKCButton.ButtonStates.Normal);
			m_assignButton.SetLocalisedText("PVP_CHOOSE");
		}
	}

	/// <summary>
	/// Only forwards to the base assign handling.
	/// </summary>
	public override void AssignPressed() {
		base.AssignPressed();
	}
}
