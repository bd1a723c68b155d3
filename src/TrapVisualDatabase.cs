/// <summary>
/// The look of each trap.
/// </summary>
public class TrapVisualDatabase : SerializableDatabase<TrapVisualDefinition>
{
	public const string ResourcesDataFile = "Data/TrapVisualDatabase";
}
