using UnityEngine;

/// <summary>
/// An artifact (relic) of the ArtifactDatabase: the effect it gives the dungeon, its value at
/// level 1 and what each further level adds, up to its top level.
/// </summary>
[System.Serializable]
public class ArtifactDefinition : DatabaseDefinition
{
	[SerializeField]
	private string m_artifactId;
	[SerializeField]
	private CharacterEffectManager.EffectType m_effect;
	[SerializeField]
	private float m_baseValue;
	[SerializeField]
	private float m_valuePerLevel;
	[SerializeField]
	private int m_maxLevel;

	public override string ID { get { return m_artifactId; } }
	public CharacterEffectManager.EffectType Effect { get { return m_effect; } }
	public int MaxLevel { get { return m_maxLevel; } }

	/// <summary>
	/// The effect's value at a level of 1 or more: 1.1 with 0.05 per level gives 1.2 at level 3.
	/// </summary>
	public float ValueAtLevel(int level)
	{
		return m_baseValue + m_valuePerLevel * (level - 1);
	}
}
