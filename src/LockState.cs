/// <summary>
/// A collectable's state, in order: Locked, then Unlocked (can be found), then Owned.
/// </summary>
public enum LockState
{
	Locked,
	Unlocked,
	Owned
}
