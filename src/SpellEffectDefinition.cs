using System;
using UnityEngine;

/// <summary>
/// One effect a spell applies. It waits DelaySeconds, then lasts DurationSeconds (a negative
/// duration lasts until the spell stops it, zero applies it once). The value fields are zero when
/// unused; multipliers hold the change, so 0.25 means 25% more and -0.2 means 20% less. Values and
/// duration grow by their per-level fraction for each caster level above 1.
/// </summary>
[Serializable]
public class SpellEffectDefinition : DatabaseDefinition
{
	[SerializeField]
	private string m_id;
	[SerializeField]
	private double m_delaySeconds;
	[SerializeField]
	private double m_durationSeconds;
	[SerializeField]
	private float m_valuePerLevel;
	[SerializeField]
	private float m_durationPerLevel;

	[SerializeField]
	private float m_heal;
	[SerializeField]
	private float m_nuke;
	[SerializeField]
	private float m_stunDurationSeconds;
	[SerializeField]
	private float m_pushDistance;
	[SerializeField]
	private float m_generateGoldSeconds;
	[SerializeField]
	private float m_baseHealthMultiplier;
	[SerializeField]
	private float m_attackDamageMultiplier;
	[SerializeField]
	private float m_attackCooldownMultiplier;
	[SerializeField]
	private float m_tapDamageMultiplier;
	[SerializeField]
	private float m_goldProductionMultiplier;
	[SerializeField]
	private float m_goldProductionSpeedMultiplier;
	[SerializeField]
	private float m_movementSpeedMultiplier;
	[SerializeField]
	private float m_dungeonDollarBonusIncrease;
	[SerializeField]
	private float m_curse;

	public override string ID { get { return m_id; } }
	public double DelaySeconds { get { return m_delaySeconds; } }
	public double DurationSeconds { get { return m_durationSeconds; } }
	public float ValuePerLevel { get { return m_valuePerLevel; } }
	public float DurationPerLevel { get { return m_durationPerLevel; } }

	public float Heal { get { return m_heal; } }
	public float Nuke { get { return m_nuke; } }
	public float StunDurationSeconds { get { return m_stunDurationSeconds; } }
	public float PushDistance { get { return m_pushDistance; } }
	public float GenerateGoldSeconds { get { return m_generateGoldSeconds; } }
	public float BaseHealthMultiplier { get { return m_baseHealthMultiplier; } }
	public float AttackDamageMultiplier { get { return m_attackDamageMultiplier; } }
	public float AttackCooldownMultiplier { get { return m_attackCooldownMultiplier; } }
	public float TapDamageMultiplier { get { return m_tapDamageMultiplier; } }
	public float GoldProductionMultiplier { get { return m_goldProductionMultiplier; } }
	public float GoldProductionSpeedMultiplier { get { return m_goldProductionSpeedMultiplier; } }
	public float MovementSpeedMultiplier { get { return m_movementSpeedMultiplier; } }
	public float DungeonDollarBonusIncrease { get { return m_dungeonDollarBonusIncrease; } }
	public float Curse { get { return m_curse; } }
}
