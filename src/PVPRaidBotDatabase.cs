/// <summary>
/// The practice opponents met, in order, before matchmaking with other players.
/// </summary>
public class PVPRaidBotDatabase : SerializableDatabase<PVPRaidBotDefinition>
{
}
