using System;
using UnityEngine;

/// <summary>
/// How likely a spell card is to be drawn, keyed by the card's id; FirstTimeWeight applies to the
/// first draw.
/// </summary>
[Serializable]
public class SpellCardUnlockDefinition : DatabaseDefinition
{
	[SerializeField]
	private string m_spellCardId;
	[SerializeField]
	private int m_weight;
	[SerializeField]
	private int m_firstTimeWeight;

	public override string ID { get { return m_spellCardId; } }
	public int Weight { get { return m_weight; } }
	public int FirstTimeWeight { get { return m_firstTimeWeight; } }
}
