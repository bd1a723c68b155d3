/// <summary>
/// The look of a prestige sequence; Unknown lets PrestigeSequenceLoader pick one at random.
/// </summary>
public enum PrestigeType
{
	Unknown = 0,
	Standard = 1,
}
