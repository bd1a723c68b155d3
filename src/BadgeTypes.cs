/// <summary>
/// The badge shown on a game area's button; None shows none.
/// </summary>
public enum BadgeTypes
{
    None,
    New,
    Exclaimation,
    Count,
    Special
}
