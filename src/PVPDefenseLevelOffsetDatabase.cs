/// <summary>
/// How many levels an opponent's defenders gain, by the attacker's PvP tier.
/// </summary>
public class PVPDefenseLevelOffsetDatabase : SerializableDatabase<PVPDefenseLevelOffsetDefinition>
{
}
