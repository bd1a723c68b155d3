using UnityEngine;

[System.Serializable]
public class TapDamageDefinition : DatabaseDefinition
{
	[SerializeField]
	private string m_levelId;
	[SerializeField]
	private float m_baseTapDamage;

	/// <summary>
	/// The room level's ID, such as "LVL000".
	/// </summary>
	public override string ID { get { return m_levelId; } }

	public float BaseTapDamage { get { return m_baseTapDamage; } }
}
