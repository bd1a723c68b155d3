/*
 * Shows a spell card's effect object while its spell is cast, and hides it on enable, on
 * initialisation and when the effect finishes; Initialize must supply the card before
 * TriggerEffect or Definition is used.
 */
using UnityEngine;

public class SpellCardEffect : MonoBehaviour
{
	[SerializeField]
	private GameObject      m_effects;
	
	private SpellCard 		m_spellCard;

	public SpellCardDefinition Definition { get { return m_spellCard.Definition; }}

	private void OnEnable()
	{
		m_effects.Hide();
	}

	public void Initialize(SpellCard spellCard)
	{
		m_spellCard = spellCard;

		m_effects.Hide();
	}

	public void TriggerEffect()
	{
		m_effects.Show();
		m_spellCard.CastSpell();
	}

	public void TriggerSpellDamage()
	{
	}

	public void SpellEffectFinished()
	{
		m_effects.Hide();
	}
}
