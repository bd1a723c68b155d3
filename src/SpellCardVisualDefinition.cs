using System;
using UnityEngine;

/// <summary>
/// A spell card's look, keyed by the card's id.
/// </summary>
[Serializable]
public class SpellCardVisualDefinition : DatabaseDefinition
{
	[SerializeField]
	private string m_spellCardId;

	public override string ID { get { return m_spellCardId; } }
}
