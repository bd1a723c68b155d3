/// <summary>
/// The way the tutorial finger points at its target; tutorial data gives it by number.
/// </summary>
public enum FingerDirection
{
	PointDown,
	PointUp,
	PointLeft,
	PointRight
}
