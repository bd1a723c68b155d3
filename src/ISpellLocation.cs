using System;

/// <summary>
/// Somewhere a spell visual can stand: a room of an environment and a 0..1 position across it.
/// Hurt is raised when whatever stands there takes damage.
/// </summary>
public interface ISpellLocation
{
	int EnvironmentIndex { get; }
	int RoomIndex { get; }
	float RoomPosition { get; }

	event Action<DamageInfo> Hurt;
}
