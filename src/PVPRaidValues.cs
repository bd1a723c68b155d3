using UnityEngine;

/// <summary>
/// The PvP raid's numbers: its time limit, the seconds before the next raider of each rarity can be
/// sent, and the tap damage in another player's dungeon.
/// </summary>
public class PVPRaidValues : DataValues
{
	[SerializeField]
	private float m_raidTimeSeconds;
	[SerializeField]
	private float m_raiderCooldownSecondsCommon;
	[SerializeField]
	private float m_raiderCooldownSecondsRare;
	[SerializeField]
	private float m_raiderCooldownSecondsEpic;
	[SerializeField]
	private float m_baseTapDamage;

	public float RaidTimeSeconds { get { return m_raidTimeSeconds; } }
	public float RadierCooldownSecondsCommon { get { return m_raiderCooldownSecondsCommon; } }
	public float RaiderCooldownSecondsRare { get { return m_raiderCooldownSecondsRare; } }
	public float RaiderCooldownSecondsEpic { get { return m_raiderCooldownSecondsEpic; } }
	public float BaseTapDamage { get { return m_baseTapDamage; } }
}
