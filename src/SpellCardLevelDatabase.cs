public class SpellCardLevelDatabase : SerializableDatabase<SpellCardLevelDefinition>
{
	public const string ResourcesDataFile = "Data/SpellCardLevelDatabase";

	/// <summary>
	/// The row for a level, null when no row holds it.
	/// </summary>
	public SpellCardLevelDefinition GetDataForLevel(int level)
	{
		for (int i = 0; i < m_definitions.Count; i++)
		{
			if (m_definitions[i].Level == level)
			{
				return m_definitions[i];
			}
		}
		return null;
	}
}
