/// <summary>
/// The project's physics and camera layers (Unity's user layers start at 8).
/// </summary>
public static class Layers
{
    public const int SubVisual = 8;
}
