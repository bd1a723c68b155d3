/// <summary>
/// Database of SpellEffectDefinition entries; ResourcesDataFile holds its data path.
/// </summary>
public class SpellEffectDatabase : SerializableDatabase<SpellEffectDefinition>
{
	public const string ResourcesDataFile = "Data/SpellEffectDatabase";
}
