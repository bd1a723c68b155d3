using System;
using UnityEngine;

/// <summary>
/// A spell: which event casts it, how long until it can cast again, and up to two effects (ids in
/// the spell effect table).
/// </summary>
[Serializable]
public class SpellDefinition : DatabaseDefinition
{
	/// <summary>
	/// The event that casts the spell; None never casts.
	/// </summary>
	public enum Triggers
	{
		None,
		Timer,
		PlayerCast,
		TapDamage,
	}

	[SerializeField]
	private string m_id;
	[SerializeField]
	private Triggers m_trigger;
	[SerializeField]
	private float m_cooldownSeconds;
	[SerializeField]
	private string m_effect1;
	[SerializeField]
	private string m_effect2;

	public override string ID { get { return m_id; } }
	public Triggers Trigger { get { return m_trigger; } }
	public float CooldownSeconds { get { return m_cooldownSeconds; } }
	public string Effect1 { get { return m_effect1; } }
	public string Effect2 { get { return m_effect2; } }
}
