using System;
using UnityEngine;

/// <summary>
/// The balancing of a prestige's payout: the multipliers PrestigeManager applies to rooms unlocked,
/// room levels, audits won and PvP raids won, and the flat bonus per raid.
/// </summary>
[Serializable]
public class PrestigeDataDefinition : DatabaseDefinition
{
	[SerializeField]
	private string m_id;
	[SerializeField]
	private double m_baseMultiplier;
	[SerializeField]
	private double m_multiplierPerRoom;
	[SerializeField]
	private double m_multiplierPerStar;
	[SerializeField]
	private double m_multiplierPerRaid;
	[SerializeField]
	private double m_bonusPerRaid;
	[SerializeField]
	private double m_basePVPMultiplier;
	[SerializeField]
	private double m_bonusPerPVPRaid;

	public override string ID { get { return m_id; } }

	public double BaseMultiplier { get { return m_baseMultiplier; } }
	public double MultiplierPerRoom { get { return m_multiplierPerRoom; } }
	public double MultiplierPerStar { get { return m_multiplierPerStar; } }
	public double MultiplierPerRaid { get { return m_multiplierPerRaid; } }
	public double BonusPerRaid { get { return m_bonusPerRaid; } }
	public double BasePVPMultiplier { get { return m_basePVPMultiplier; } }
	public double BonusPerPVPRaid { get { return m_bonusPerPVPRaid; } }
}
