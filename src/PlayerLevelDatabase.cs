/*
 * Per-level data rows. Each PlayerLevelDefinition holds a level number, the cost of the next
 * level, and a spell ID with its level.
 */
using System;
using UnityEngine;

public class PlayerLevelDatabase : SerializableDatabase<PlayerLevelDefinition>
{
	public const string ResourcesDataFile = "Data/PlayerLevelDatabase";
}

[Serializable]
public class PlayerLevelDefinition : DatabaseDefinition
{
	[SerializeField]
	private int m_playerLevel;

	[SerializeField]
	private int m_nextLevelCost;

	[SerializeField]
	private string m_spellId;

	[SerializeField]
	private int m_spellLevel;

	/// <summary>
	/// The key is the level number as text, so level 7 gives the ID "7".
	/// </summary>
	public override string ID
	{
		get { return m_playerLevel.ToString(); }
	}

	public int PlayerLevel
	{
		get { return m_playerLevel; }
	}

	public int NextLevelCost
	{
		get { return m_nextLevelCost; }
	}

	public string SpellID
	{
		get { return m_spellId; }
	}

	public int SpellLevel
	{
		get { return m_spellLevel; }
	}
}
