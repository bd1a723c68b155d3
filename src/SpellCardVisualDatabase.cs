/// <summary>
/// Database of SpellCardVisualDefinition entries; ResourcesDataFile holds its data path.
/// </summary>
public class SpellCardVisualDatabase : SerializableDatabase<SpellCardVisualDefinition>
{
	public const string ResourcesDataFile = "Data/SpellCardVisualDatabase";
}
