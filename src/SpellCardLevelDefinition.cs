using System;
using UnityEngine;

/// <summary>
/// One spell card level: the duplicates needed to reach the next level for each rarity, and how
/// much the card's health, damage and power grow at this level.
/// </summary>
[Serializable]
public class SpellCardLevelDefinition : DatabaseDefinition
{
	[SerializeField]
	private int m_level;
	[SerializeField]
	private int m_nextLevelCostCommon;
	[SerializeField]
	private int m_nextLevelCostRare;
	[SerializeField]
	private int m_nextLevelCostEpic;
	[SerializeField]
	private float m_spellHealthMultiplier;
	[SerializeField]
	private float m_spellDamageMinMultiplier;
	[SerializeField]
	private float m_spellDamageMaxMultiplier;
	[SerializeField]
	private float m_powerLevelMultiplier;

	public override string ID { get { return m_level.ToString(); } }
	public int Level { get { return m_level; } }
	public int NextLevelCostCommon { get { return m_nextLevelCostCommon; } }
	public int NextLevelCostRare { get { return m_nextLevelCostRare; } }
	public int NextLevelCostEpic { get { return m_nextLevelCostEpic; } }
	public float SpellHealthMultiplier { get { return m_spellHealthMultiplier; } }
	public float SpellDamageMinMultiplier { get { return m_spellDamageMinMultiplier; } }
	public float SpellDamageMaxMultiplier { get { return m_spellDamageMaxMultiplier; } }
	public float PowerLevelMultiplier { get { return m_powerLevelMultiplier; } }
}
