/// <summary>
/// The object layers of the scenes, by number; SubVisual holds visuals drawn as part of another.
/// </summary>
public static class Layers
{
    public const int SubVisual = 8;
}
