/// <summary>
/// The status line of the SDK's sample screens: the last action the player chose.
/// </summary>
public static class StatusValues
{
    public static string statusText = string.Empty;
}
