/// <summary>
/// The sorting layers renderers are drawn on, by name.
/// </summary>
public static class SortingLayers
{
    public const string UI = "UI";
}
