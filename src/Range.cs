/// <summary>
/// How far a character reaches with its attack, nearest first, so bands compare by distance.
/// </summary>
public enum Range
{
	Melee,
	Midfield,
	Long
}
