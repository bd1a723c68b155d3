/// <summary>
/// The state GameAreaManager keeps for one game area.
/// </summary>
public class GameAreaState : IGameAreaState
{
    public GameAreaState(GameAreas gameArea)
    {
        GameArea = gameArea;
        IsAvailable = true;
    }

    public GameAreas GameArea { get; private set; }
    public bool IsAvailable { get; set; }
    public BadgeTypes Badge { get; set; }
}
