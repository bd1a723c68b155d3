/// <summary>
/// The looks of the prestige sequence, found by type or picked at random.
/// </summary>
public class PrestigeVisualDatabase : SerializableDatabase<PrestigeVisualDefinition>
{
	/// <summary>
	/// The first definition of that type, or null when there is none.
	/// </summary>
	public PrestigeVisualDefinition GetDefinition(PrestigeType type)
	{
		for (int i = 0; i < m_definitions.Count; i++)
		{
			if (m_definitions[i].Type == type)
			{
				return m_definitions[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Any one definition, or null when the table is empty.
	/// </summary>
	public PrestigeVisualDefinition GetRandomDefinition()
	{
		if (m_definitions.Count == 0)
		{
			return null;
		}
		return m_definitions[UnityEngine.Random.Range(0, m_definitions.Count)];
	}
}
