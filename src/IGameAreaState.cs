/// <summary>
/// The state of one game area: whether the player can reach it and the badge it shows.
/// </summary>
public interface IGameAreaState
{
    GameAreas GameArea { get; }
    bool IsAvailable { get; }
    BadgeTypes Badge { get; }
}
