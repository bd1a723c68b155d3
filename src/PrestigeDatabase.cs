/// <summary>
/// The prestige balancing table; PrestigeManager uses its first entry.
/// </summary>
public class PrestigeDatabase : SerializableDatabase<PrestigeDataDefinition>
{
}
