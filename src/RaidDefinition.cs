using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One audit of a location: the raiders it sends, one after another, and the chest won by beating
/// it. A location's rows, in table order, are the legs of its audit series; its tier colours the
/// leg in the raid summary.
/// </summary>
[System.Serializable]
public class RaidDefinition : DatabaseDefinition
{
	/// <summary>
	/// A raider of the audit: a monster of the CharacterDatabase at a level.
	/// </summary>
	[System.Serializable]
	public class RaiderDefinition
	{
		public string ID;
		public int Level;
	}

	[SerializeField]
	private string m_raidId;
	[SerializeField]
	private int m_locationIndex;
	[SerializeField]
	private int m_tier;
	[SerializeField]
	private string m_chestId;
	[SerializeField]
	private float m_secondsBetweenRaiders;
	[SerializeField]
	private List<RaiderDefinition> m_raiders = new List<RaiderDefinition>();

	public override string ID { get { return m_raidId; } }

	public int LocationIndex { get { return m_locationIndex; } }

	/// <summary>
	/// Locations have no table of their own; a location's id is its index as text.
	/// </summary>
	public string LocationId { get { return m_locationIndex.ToString(); } }

	public int Tier { get { return m_tier; } }
	public string ChestId { get { return m_chestId; } }
	public float SecondsBetweenRaiders { get { return m_secondsBetweenRaiders; } }
	public List<RaiderDefinition> Raiders { get { return m_raiders; } }
}
