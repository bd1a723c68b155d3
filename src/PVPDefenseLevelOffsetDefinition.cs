/*
 * Holds one serialized row of defence level offsets for a PvP tier, one offset each for common,
 * rare and epic. The tier number, written as text, serves as the row's ID.
 */
using UnityEngine;

[System.Serializable]
public class PVPDefenseLevelOffsetDefinition : DatabaseDefinition
{
	[SerializeField]
	private int m_pvpTier;
	[SerializeField]
	private int m_defenseLevelOffsetCommon;
	[SerializeField]
	private int m_defenseLevelOffsetRare;
	[SerializeField]
	private int m_defenseLevelOffsetEpic;

	public override string ID { get { return m_pvpTier.ToString(); } }

	public int PvPTier { get { return m_pvpTier; } }
	public int DefenseLevelOffsetCommon { get { return m_defenseLevelOffsetCommon; } }
	public int DefenseLevelOffsetRare { get { return m_defenseLevelOffsetRare; } }
	public int DefenseLevelOffsetEpic { get { return m_defenseLevelOffsetEpic; } }
}
