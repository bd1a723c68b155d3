using UnityEngine;

/// <summary>
/// The PvP raid's tuning: how long a raid lasts, the base tap damage in an opponent's dungeon, and
/// how long a raider of each rarity rests before it can be sent again.
/// </summary>
public class PVPRaidValues : ScriptableObject
{
	[SerializeField]
	private float m_raidTimeSeconds;
	[SerializeField]
	private float m_baseTapDamage;
	[SerializeField]
	private float m_raiderCooldownSecondsCommon;
	[SerializeField]
	private float m_raiderCooldownSecondsRare;
	[SerializeField]
	private float m_raiderCooldownSecondsEpic;

	public float RaidTimeSeconds { get { return m_raidTimeSeconds; } }
	public float BaseTapDamage { get { return m_baseTapDamage; } }
	public float RadierCooldownSecondsCommon { get { return m_raiderCooldownSecondsCommon; } }
	public float RaiderCooldownSecondsRare { get { return m_raiderCooldownSecondsRare; } }
	public float RaiderCooldownSecondsEpic { get { return m_raiderCooldownSecondsEpic; } }
}
