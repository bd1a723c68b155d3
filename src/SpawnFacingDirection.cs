/// <summary>
/// Which way a character's look faces when it is made; looks face right as drawn.
/// </summary>
public enum SpawnFacingDirection
{
	Left,
	Right
}
