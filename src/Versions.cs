/// <summary>
/// The game's releases an offer can be limited to: its VersionMin and VersionMax name the first
/// and last release that show it, and Any leaves that end open. A release's name is its version
/// number (V1_0 is 1.0).
/// </summary>
public enum Versions
{
	Any = 0,
	V1_0 = 1,
}
