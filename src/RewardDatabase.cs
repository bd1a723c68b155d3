/// <summary>
/// The reward table: what each reward id gives, read by RewardManager.
/// </summary>
public class RewardDatabase : SerializableDatabase<RewardDefinition>
{
    public const string ResourcesDataFile = "Data/RewardDatabase";
}
