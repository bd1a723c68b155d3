/// <summary>
/// The traps the player can collect.
/// </summary>
public class TrapDatabase : SerializableDatabase<TrapDefinition>
{
	public const string ResourcesDataFile = "Data/TrapDatabase";
}
