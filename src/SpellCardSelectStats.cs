/*
 * Detail panel for a SpellCard in the selection list: after the base fill, it sets the card frame
 * and a description translated from the key built from the card definition's ID.
 */
using MelriLor.Core;
using MelriLor.Localisation;
using MelriLor.UI;
using UnityEngine;

public class SpellCardSelectStats : ASelectStats<SpellCard> {
	[SerializeField]
	private SpellCardFrameDisplay m_frameDisplay;
	[SerializeField]
	private SmartText m_descriptionText;


	public override Rarity ItemRarity {
		get {
			return m_item.Definition.Rarity;
		}
	}

	public override void Populate() {
		base.Populate();

		m_frameDisplay.SetSpellCard(m_item, -1);

		m_descriptionText.text = Singleton<Localisation>.Instance.Translate(LocalisationStrings.GetSpellCardDescription(m_item.Definition.ID));
	}

	public override void AssignPressed() {
		base.AssignPressed();
	}
}
