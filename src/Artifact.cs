/// <summary>
/// One artifact of the dungeon: locked at level 0, then unlocked at level 1 and levelled up to its
/// definition's top level. While unlocked it gives its effect at its level's value.
/// </summary>
public class Artifact
{
	private readonly ArtifactDefinition m_definition;
	private int m_level;

	public Artifact(ArtifactDefinition definition)
	{
		m_definition = definition;
	}

	public ArtifactDefinition Definition { get { return m_definition; } }

	public int Level
	{
		get { return m_level; }
		set { m_level = UnityEngine.Mathf.Clamp(value, 0, m_definition.MaxLevel); }
	}

	public bool IsUnlocked { get { return m_level > 0; } }
	public bool IsLevelMaxed { get { return m_level >= m_definition.MaxLevel; } }

	public float EffectValue { get { return m_definition.ValueAtLevel(m_level); } }
}
