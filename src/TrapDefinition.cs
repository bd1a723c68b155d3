using UnityEngine;

/// <summary>
/// A trap of the TrapDatabase: its rarity and top level, the spell it casts when it fires, its
/// charges and the seconds each charge takes to come back, and its base power.
/// </summary>
[System.Serializable]
public class TrapDefinition : DatabaseDefinition
{
	[SerializeField]
	private string m_trapId;
	[SerializeField]
	private Rarity m_rarity;
	[SerializeField]
	private int m_maxLevel;
	[SerializeField]
	private string m_spellId;
	[SerializeField]
	private int m_maxCharges;
	[SerializeField]
	private float m_secondsPerCharge;
	/// <summary>
	/// The share of the charges at or below which a room shows the recharge panel by itself.
	/// </summary>
	[SerializeField]
	private float m_rechargeShowUIScale;
	[SerializeField]
	private float m_basePowerLevel;

	public override string ID { get { return m_trapId; } }
	public Rarity Rarity { get { return m_rarity; } }
	public int MaxLevel { get { return m_maxLevel; } }
	public string SpellID { get { return m_spellId; } }
	public int MaxCharges { get { return m_maxCharges; } }
	public float SecondsPerCharge { get { return m_secondsPerCharge; } }
	public float RechargeShowUIScale { get { return m_rechargeShowUIScale; } }
	public float BasePowerLevel { get { return m_basePowerLevel; } }
}
