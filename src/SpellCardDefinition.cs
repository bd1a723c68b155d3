using System;
using UnityEngine;

/// <summary>
/// A spell card: the spell it casts, its rarity and top level, and its base health, damage and
/// power before the level table scales them.
/// </summary>
[Serializable]
public class SpellCardDefinition : DatabaseDefinition
{
	[SerializeField]
	private string m_id;
	[SerializeField]
	private string m_spellId;
	[SerializeField]
	private Rarity m_rarity;
	[SerializeField]
	private int m_maxLevel;
	[SerializeField]
	private int m_baseSpellHealth;
	[SerializeField]
	private int m_baseSpellDamageMin;
	[SerializeField]
	private int m_baseSpellDamageMax;
	[SerializeField]
	private float m_basePowerLevel;

	public override string ID { get { return m_id; } }
	public string SpellID { get { return m_spellId; } }
	public Rarity Rarity { get { return m_rarity; } }
	public int MaxLevel { get { return m_maxLevel; } }
	public int BaseSpellHealth { get { return m_baseSpellHealth; } }
	public int BaseSpellDamageMin { get { return m_baseSpellDamageMin; } }
	public int BaseSpellDamageMax { get { return m_baseSpellDamageMax; } }
	public float BasePowerLevel { get { return m_basePowerLevel; } }
}
