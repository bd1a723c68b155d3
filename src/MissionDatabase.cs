/// <summary>
/// The mission table.
/// </summary>
public class MissionDatabase : Database<MissionDefinition>
{
	public const string ResourcesDataFile = "Data/MissionDatabase";
}
