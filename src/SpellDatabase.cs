/// <summary>
/// Database of SpellDefinition entries, with ResourcesDataFile as a constant path string.
/// </summary>
public class SpellDatabase : SerializableDatabase<SpellDefinition>
{
    public const string ResourcesDataFile = "Data/SpellDatabase";

    public SpellDatabase() { }
}
