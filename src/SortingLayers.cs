/// <summary>
/// The project's renderer sorting layers, by name.
/// </summary>
public static class SortingLayers
{
    public const string UI = "UI";
}
