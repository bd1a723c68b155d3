/// <summary>
/// The artifacts the player can buy and level.
/// </summary>
public class ArtifactDatabase : SerializableDatabase<ArtifactDefinition>
{
	public const string ResourcesDataFile = "Data/ArtifactDatabase";
}
