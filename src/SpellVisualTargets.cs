/// <summary>
/// Where a spell visual template is placed: on the caster, on the room the spell was cast in, on
/// the room the caster stands in now, on each target, or on every room of the cast environment.
/// </summary>
public enum SpellVisualTargets
{
	Caster,
	Room,
	CurrentRoom,
	Targets,
	AllRooms,
}
