using UnityEngine;

/// <summary>
/// The base damage of a tap in a room of one room level, keyed by the level's id.
/// </summary>
[System.Serializable]
public class TapDamageDefinition : DatabaseDefinition
{
	[SerializeField]
	private string m_levelId;
	[SerializeField]
	private float m_baseTapDamage;

	public override string ID { get { return m_levelId; } }
	public float BaseTapDamage { get { return m_baseTapDamage; } }
}
