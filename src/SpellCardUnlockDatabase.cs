/// <summary>
/// Database of SpellCardUnlockDefinition entries; ResourcesDataFile holds its data path.
/// </summary>
public class SpellCardUnlockDatabase : SerializableDatabase<SpellCardUnlockDefinition>
{
	public const string ResourcesDataFile = "Data/SpellCardUnlockDatabase";
}
