/// <summary>
/// The side a spell caster fights on: the dungeon's defenders or the raiding attackers.
/// </summary>
public enum Teams
{
	Defender,
	Attacker
}
